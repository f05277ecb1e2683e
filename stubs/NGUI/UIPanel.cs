// Stand-in for the NGUI UI library: UIPanel, which holds widgets and may clip them to a rectangle.
using UnityEngine;

public class UIPanel : UIRect
{
	public enum RenderQueue
	{
		Automatic,
		StartAt,
		Explicit
	}

	public RenderQueue renderQueue = RenderQueue.Automatic;
	public int startingRenderQueue = 3000;
	// The renderer's sorting order of the panel's draw calls.
	public int sortingOrder;

	[SerializeField] int mDepth;
	[SerializeField] float mAlpha = 1f;
	[SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	// The clip rectangle: centre (x, y) and size (z, w) in the panel's space; NGUI's default.
	[SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	[SerializeField] Vector2 mClipOffset = Vector2.zero;

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public UIDrawCall.Clipping clipping
	{
		get { return mClipping; }
		set { mClipping = value; }
	}

	// The clip rectangle as set: centre (x, y) and size (z, w).
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	// Places the anchors anew; the stand-in keeps them and lays nothing out by them.
	public void ResetAnchors()
	{
	}

	// How far the clip rectangle has been scrolled from where it was set.
	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	// The visible area as centre and size in the panel's space: the clip rectangle, scrolled, when the
	// panel clips; else the whole virtual screen of its root, centred on the panel, as in NGUI.
	internal Vector4 finalClipRegion
	{
		get
		{
			if (mClipping != UIDrawCall.Clipping.None)
			{
				return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
			}
			UIRoot root = NGUITools.FindInParents<UIRoot>(transform);
			float h = root != null ? root.activeHeight : Screen.height;
			return new Vector4(0f, 0f, Screen.width * h / Screen.height, h);
		}
	}

	internal Vector3[] worldCorners
	{
		get
		{
			Vector4 cr = finalClipRegion;
			float x0 = cr.x - cr.z * 0.5f;
			float y0 = cr.y - cr.w * 0.5f;
			float x1 = x0 + cr.z;
			float y1 = y0 + cr.w;
			Transform t = transform;
			return new Vector3[] { t.TransformPoint(new Vector3(x0, y0, 0f)), t.TransformPoint(new Vector3(x0, y1, 0f)), t.TransformPoint(new Vector3(x1, y1, 0f)), t.TransformPoint(new Vector3(x1, y0, 0f)) };
		}
	}

	// How far content spanning min..max (in the panel's space) must move to lie within the visible area.
	public virtual Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		Vector4 cr = finalClipRegion;
		float offsetX = cr.z * 0.5f;
		float offsetY = cr.w * 0.5f;
		Vector2 minArea = new Vector2(cr.x - offsetX, cr.y - offsetY);
		Vector2 maxArea = new Vector2(cr.x + offsetX, cr.y + offsetY);
		return NGUIMath.ConstrainRect(min, max, minArea, maxArea);
	}

	// Rebuilds the panel's draw calls; the stand-in draws nothing, so there is nothing to rebuild.
	public void Update()
	{
	}
}
