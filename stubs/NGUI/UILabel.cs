// Stand-in for the NGUI UI library: labels.
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField] string mText = "";
	[SerializeField] int mFontSize = 16;

	public bool applyGradient;
	public NGUIText.Alignment alignment = NGUIText.Alignment.Automatic;

	// As in NGUI, null text is kept as an empty string.
	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}

	// NGUI keeps the font size within 0..256.
	public int fontSize
	{
		get { return mFontSize; }
		set { mFontSize = Mathf.Clamp(value, 0, 256); }
	}
}
