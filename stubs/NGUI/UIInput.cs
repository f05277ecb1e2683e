// Stand-in for the NGUI UI library: UIInput, a text field shown through its label.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	// At most this many characters when above 0.
	public int characterLimit;
	// Whether the device keyboard hides its own text box; a stand-in has no keyboard, so it is only kept.
	public bool hideInput;

	[SerializeField] string mValue = "";
	[SerializeField] string mDefaultText = "";

	bool mSelected;
	bool mSubmitting;

	public string value
	{
		get { return mValue; }
		set
		{
			string v = value ?? "";
			if (characterLimit > 0 && v.Length > characterLimit)
			{
				v = v.Substring(0, characterLimit);
			}
			if (mValue != v)
			{
				mValue = v;
				UpdateLabel();
			}
		}
	}

	// The text the label shows while the input is empty and not selected.
	public string defaultText
	{
		get { return mDefaultText; }
		set
		{
			mDefaultText = value ?? "";
			UpdateLabel();
		}
	}

	// The label that shows the text: on this object or under it.
	UILabel Label()
	{
		UILabel label = GetComponentInChildren<UILabel>();
		return label != null ? label : GetComponent<UILabel>();
	}

	void UpdateLabel()
	{
		UILabel label = Label();
		if (label != null)
		{
			label.text = mSelected || !string.IsNullOrEmpty(mValue) ? mValue : mDefaultText;
		}
	}

	void Start()
	{
		UpdateLabel();
	}

	// Selected, the input edits its value: the label shows the value even when it is empty.
	protected virtual void OnSelect(bool isSelected)
	{
		if (isSelected && !isActiveAndEnabled)
		{
			return;
		}
		mSelected = isSelected;
		UpdateLabel();
	}

	internal bool isSelected
	{
		get { return mSelected; }
	}

	// The text is done (the keyboard's Done or Return): runs onSubmit, unless an onSubmit of this input
	// is already running.
	internal void Submit()
	{
		if (mSubmitting || !isActiveAndEnabled)
		{
			return;
		}
		mSubmitting = true;
		try
		{
			EventDelegate.Execute(onSubmit);
		}
		finally
		{
			mSubmitting = false;
		}
	}
}
