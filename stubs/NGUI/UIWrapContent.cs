// Stand-in for the NGUI UI library: UIWrapContent, which lays out the items of a scroll view in a row or a column.
using UnityEngine;

public class UIWrapContent : MonoBehaviour
{
	// The distance between two items.
	public int itemSize = 100;

	// Whether items outside the panel are hidden, and the range of item indices (both 0: no limit);
	// kept for the code that sets them.
	public bool cullContent = true;
	public int minIndex;
	public int maxIndex;

	// Whether the items run along x (the scroll view above moves horizontally) or down y.
	protected bool mHorizontal;

	void Awake()
	{
		CacheScrollView();
	}

	// As in NGUI, the items are laid out when the component starts.
	void Start()
	{
		ResetChildPositions();
	}

	protected bool CacheScrollView()
	{
		UIScrollView scroll = NGUITools.FindInParents<UIScrollView>(transform);
		if (scroll == null)
		{
			return false;
		}
		mHorizontal = scroll.movement == UIScrollView.Movement.Horizontal;
		return true;
	}

	// Puts the children one item apart from the origin: rightwards in a row, downwards in a column.
	protected virtual void ResetChildPositions()
	{
		CacheScrollView();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			t.localPosition = mHorizontal ? new Vector3(i * itemSize, 0f, 0f) : new Vector3(0f, -i * itemSize, 0f);
		}
	}

	// Called for an item that took a new place. NGUI's own version only hands the item to a listener
	// that this game does not use; subclasses fill the item in.
	protected virtual void UpdateItem(Transform item, int index)
	{
	}
}
