// Stand-in for the NGUI UI library: UIRect, the base of widgets and panels, with the anchors that tie
// its edges to another transform. The anchors are kept; the stand-in lays nothing out by them.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;

		public AnchorPoint(float relative)
		{
			this.relative = relative;
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint(0f);
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint(0f);
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	public GameObject cachedGameObject
	{
		get { return gameObject; }
	}

	public Transform cachedTransform
	{
		get { return transform; }
	}

	// Ties all four edges to the target's, with no offset.
	public void SetAnchor(Transform t)
	{
		foreach (AnchorPoint a in new AnchorPoint[] { leftAnchor, rightAnchor, bottomAnchor, topAnchor })
		{
			a.target = t;
			a.absolute = 0;
		}
		leftAnchor.relative = bottomAnchor.relative = 0f;
		rightAnchor.relative = topAnchor.relative = 1f;
	}

	// The message that lays the rect out by its anchors; the stand-in keeps the anchors and lays
	// nothing out (as UIPanel.ResetAnchors).
	protected virtual void OnAnchor()
	{
	}
}
