// Stand-in for the NGUI UI library: UICenterOnChild, which scrolls the scroll view above it to the child nearest its centre.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	void Start()
	{
		Recenter();
	}

	// Finds the active child nearest the middle of the visible area and scrolls so that it sits there,
	// along the axes the scroll view moves on. NGUI springs the panel there; the stand-in moves at once.
	public void Recenter()
	{
		UIScrollView scrollView = NGUITools.FindInParents<UIScrollView>(transform);
		if (scrollView == null || scrollView.panel == null)
		{
			return;
		}
		Transform panelTrans = scrollView.panel.transform;
		Vector4 cr = scrollView.panel.finalClipRegion;
		Vector3 center = panelTrans.TransformPoint(new Vector3(cr.x, cr.y, 0f));
		Transform closest = null;
		float min = float.MaxValue;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			if (!t.gameObject.activeInHierarchy)
			{
				continue;
			}
			float sqrDist = (t.position - center).sqrMagnitude;
			if (sqrDist < min)
			{
				min = sqrDist;
				closest = t;
			}
		}
		if (closest == null)
		{
			return;
		}
		Vector3 offset = panelTrans.InverseTransformPoint(closest.position) - panelTrans.InverseTransformPoint(center);
		if (!scrollView.canMoveHorizontally)
		{
			offset.x = 0f;
		}
		if (!scrollView.canMoveVertically)
		{
			offset.y = 0f;
		}
		offset.z = 0f;
		scrollView.MoveRelative(-offset);
	}
}
