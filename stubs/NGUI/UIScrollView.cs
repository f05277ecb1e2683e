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

	public Vector3 currentMomentum = Vector3.zero;

	// Called when a drag of the content starts; the host does not drag, so it is only kept.
	public delegate void OnDragNotification();
	public OnDragNotification onDragStarted;

	protected UIPanel mPanel;
	Vector3 mStartPosition;

	// As in NGUI, a scroll view needs a panel on its object: one is added when there is none.
	void Awake()
	{
		UIPanel[] panels = GetComponents<UIPanel>();
		mPanel = panels.Length > 0 ? panels[0] : gameObject.AddComponent<UIPanel>();
		mStartPosition = transform.localPosition;
	}

	// Stops a spring that is moving the panel.
	public void DisableSpring()
	{
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null)
		{
			sp.enabled = false;
		}
	}

	// Back to the start of the content: the panel where it was first, its clip area unscrolled.
	public void ResetPosition()
	{
		DisableSpring();
		currentMomentum = Vector3.zero;
		MoveRelative(mStartPosition - transform.localPosition);
	}

	// Moves the content back within the visible area when it has been dragged past it; true if it moved.
	public bool RestrictWithinBounds(bool instant)
	{
		Bounds b = bounds;
		Vector3 constraint = mPanel.CalculateConstrainOffset(b.min, b.max);
		if (!canMoveHorizontally)
		{
			constraint.x = 0f;
		}
		if (!canMoveVertically)
		{
			constraint.y = 0f;
		}
		if (constraint.sqrMagnitude <= 0.1f)
		{
			return false;
		}
		if (instant)
		{
			MoveRelative(constraint);
		}
		else
		{
			SpringPanel.Begin(gameObject, transform.localPosition + constraint, 13f);
		}
		return true;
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
