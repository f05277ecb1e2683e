// Stand-in for the NGUI UI library: the draw call that batches a widget, holding the material it draws with.
using UnityEngine;

public class UIDrawCall
{
	public enum Clipping
	{
		None = 0,
		TextureMask = 1,
		SoftClip = 3,
		ConstrainButDontClip = 4
	}

	readonly Material mDynamicMat;

	// As in NGUI, the draw call draws with its own copy of the widget's material; without one, with the
	// default shader of NGUI's textures.
	internal UIDrawCall(Material baseMaterial)
	{
		mDynamicMat = baseMaterial != null ? new Material(baseMaterial) : new Material(Shader.Find("Unlit/Transparent Colored"));
		mDynamicMat.name = "[NGUI] " + (baseMaterial != null ? baseMaterial.name : "Unlit/Transparent Colored");
	}

	// Frees the draw calls no panel uses; the stand-in keeps none.
	public static void ReleaseInactive()
	{
	}

	public Material dynamicMaterial
	{
		get { return mDynamicMat; }
	}
}
