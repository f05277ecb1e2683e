// Stand-in for the NGUI UI library: buttons (click callbacks, enabled state, state sprites and colours).
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	enum State
	{
		Normal,
		Pressed,
		Disabled
	}

	// The button whose onClick is running.
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	// Kept for the callers that set it: a touch screen has no hover state.
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;
	public Color disabledColor = Color.grey;

	[SerializeField] string mNormalSprite;

	// NGUI's default tint of a pressed button.
	static readonly Color s_pressedColor = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);

	Color mDefaultColor;
	bool mInitDone;
	State mState = State.Normal;

	// As in NGUI, the button's look starts from the widget on its object: its colour is the normal
	// colour and its sprite the normal sprite.
	void Init()
	{
		mInitDone = true;
		UIWidget widget = Widget();
		mDefaultColor = widget != null ? widget.color : Color.white;
		UISprite sprite = widget as UISprite;
		if (sprite != null && string.IsNullOrEmpty(mNormalSprite))
		{
			mNormalSprite = sprite.spriteName;
		}
	}

	void Awake()
	{
		if (!mInitDone)
		{
			Init();
		}
	}

	UIWidget Widget()
	{
		UIWidget[] widgets = GetComponents<UIWidget>();
		return widgets.Length > 0 ? widgets[0] : null;
	}

	// Enabled while the component is enabled and its collider (when it has one) takes touches, as in
	// NGUI; setting it turns the collider (or, without one, the component) on or off and shows the
	// normal or the disabled look.
	public bool isEnabled
	{
		get
		{
			if (!enabled)
			{
				return false;
			}
			Collider[] colliders = GetComponents<Collider>();
			return colliders.Length == 0 || colliders[0].enabled;
		}
		set
		{
			if (isEnabled == value)
			{
				return;
			}
			Collider[] colliders = GetComponents<Collider>();
			if (colliders.Length > 0)
			{
				colliders[0].enabled = value;
			}
			else
			{
				enabled = value;
			}
			SetState(value ? State.Normal : State.Disabled);
		}
	}

	public string normalSprite
	{
		get
		{
			if (!mInitDone)
			{
				Init();
			}
			return mNormalSprite;
		}
		set
		{
			if (!mInitDone)
			{
				Init();
			}
			mNormalSprite = value;
			if (mState == State.Normal)
			{
				SetSprite(value);
			}
		}
	}

	public Color defaultColor
	{
		get
		{
			if (!mInitDone)
			{
				Init();
			}
			return mDefaultColor;
		}
		set
		{
			if (!mInitDone)
			{
				Init();
			}
			mDefaultColor = value;
			if (mState == State.Normal)
			{
				SetColor(value);
			}
		}
	}

	void SetState(State state)
	{
		if (!mInitDone)
		{
			Init();
		}
		mState = state;
		switch (state)
		{
		case State.Pressed:
			SetColor(s_pressedColor);
			SetSprite(pressedSprite);
			break;
		case State.Disabled:
			SetColor(disabledColor);
			SetSprite(disabledSprite);
			break;
		default:
			SetColor(mDefaultColor);
			SetSprite(mNormalSprite);
			break;
		}
	}

	void SetColor(Color color)
	{
		UIWidget widget = Widget();
		if (widget != null)
		{
			widget.color = color;
		}
	}

	// As in NGUI, a state with no sprite of its own keeps the sprite shown.
	void SetSprite(string spriteName)
	{
		UISprite sprite = Widget() as UISprite;
		if (sprite != null && !string.IsNullOrEmpty(spriteName))
		{
			sprite.spriteName = spriteName;
		}
	}

	void OnEnable()
	{
		if (mInitDone)
		{
			SetState(isEnabled ? State.Normal : State.Disabled);
		}
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (isEnabled)
		{
			SetState(isPressed ? State.Pressed : State.Normal);
		}
	}

	// Runs onClick when enabled. As in NGUI, a click that comes while another button's onClick runs
	// is ignored (the game clears current to click a button from inside a handler).
	protected virtual void OnClick()
	{
		if (current != null || !isEnabled)
		{
			return;
		}
		current = this;
		try
		{
			EventDelegate.Execute(onClick);
		}
		finally
		{
			current = null;
		}
	}
}
