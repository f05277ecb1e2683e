// Stand-in for the NGUI UI library: textures drawn as widgets.
using System;
using UnityEngine;

public class UITexture : UIWidget
{
	[SerializeField] Texture mTexture;
	[SerializeField] Material mMat;
	[SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);

	// Set once the texture is batched (the frame after it shows with a texture or a material), cleared
	// when it is hidden or its texture or material changes, as NGUI's panels do.
	[NonSerialized] public UIDrawCall drawCall;

	public Texture mainTexture
	{
		get { return mTexture; }
		set
		{
			if (mTexture != value)
			{
				mTexture = value;
				drawCall = null;
			}
		}
	}

	public Material material
	{
		get { return mMat; }
		set
		{
			if (mMat != value)
			{
				mMat = value;
				drawCall = null;
			}
		}
	}

	public Rect uvRect
	{
		get { return mRect; }
		set { mRect = value; }
	}

	// NGUI batches in the panels' LateUpdate; a texture with nothing to draw gets no draw call.
	void LateUpdate()
	{
		if (drawCall == null && (mTexture != null || mMat != null))
		{
			drawCall = new UIDrawCall(mMat);
		}
	}

	void OnDisable()
	{
		drawCall = null;
	}
}
