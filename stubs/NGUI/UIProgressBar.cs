// Stand-in for the NGUI UI library: UIProgressBar and UISlider, which hold a value from 0 to 1 and call
// their onChange list when it changes; a slider's drag ends (onDragFinished) when it is released.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
	public delegate void OnDragFinished();

	public List<EventDelegate> onChange = new List<EventDelegate>();
	public OnDragFinished onDragFinished;
	[SerializeField] protected float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v != mValue)
			{
				mValue = v;
				EventDelegate.Execute(onChange);
			}
		}
	}
}

public class UISlider : UIProgressBar
{
	void OnPress(bool pressed)
	{
		if (!pressed && onDragFinished != null)
		{
			onDragFinished();
		}
	}
}
