// Stand-in for the NGUI UI library: UIToggle, a check box or radio button; a click flips it (a radio
// button of a group only turns on, and turns the others of its group off).
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
	static readonly List<UIToggle> s_list = new List<UIToggle>();

	public int group;
	public bool startsActive;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	bool mIsActive;

	void Awake()
	{
		mIsActive = startsActive;
		s_list.Add(this);
	}

	void OnDestroy()
	{
		s_list.Remove(this);
	}

	public bool value
	{
		get { return mIsActive; }
		set
		{
			if (mIsActive == value)
			{
				return;
			}
			mIsActive = value;
			if (value && group != 0)
			{
				foreach (UIToggle t in s_list.ToArray())
				{
					if (t != this && t.group == group)
					{
						t.value = false;
					}
				}
			}
			EventDelegate.Execute(onChange);
		}
	}

	void OnClick()
	{
		if (enabled)
		{
			value = group == 0 ? !value : true;
		}
	}
}
