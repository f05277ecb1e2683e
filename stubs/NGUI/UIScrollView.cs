// Stand-in for the NGUI UI library: UIScrollView, which moves its panel's content.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted
	}

	public Movement movement = Movement.Horizontal;

	protected UIPanel mPanel;

	// As in NGUI, a scroll view needs a panel on its object: one is added when there is none.
	void Awake()
	{
		UIPanel[] panels = GetComponents<UIPanel>();
		mPanel = panels.Length > 0 ? panels[0] : gameObject.AddComponent<UIPanel>();
	}

	public UIPanel panel
	{
		get { return mPanel; }
	}

	// The box around the content's widgets, in the scroll view's space.
	public virtual Bounds bounds
	{
		get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); }
	}

	public bool canMoveHorizontally
	{
		get { return movement == Movement.Horizontal || movement == Movement.Unrestricted; }
	}

	public bool canMoveVertically
	{
		get { return movement == Movement.Vertical || movement == Movement.Unrestricted; }
	}

	// Scrolls by moving the panel and shifting its clip area back, so that the visible area stays put
	// and the content moves under it.
	public virtual void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		Vector2 co = mPanel.clipOffset;
		co.x -= relative.x;
		co.y -= relative.y;
		mPanel.clipOffset = co;
	}
}
