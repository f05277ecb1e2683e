// Stand-in for the NGUI UI library: sprites (the name of the atlas sprite and the fill amount).
using UnityEngine;

public class UISprite : UIWidget
{
	[SerializeField] string mSpriteName = "";
	[SerializeField] float mFillAmount = 1f;

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value ?? ""; }
	}

	// Clamped to 0..1 as NGUI does (a NaN passes the clamp, as it does in Unity).
	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}
}
