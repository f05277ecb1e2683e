// Stand-in for the NGUI UI library: UIRoot, the top of a UI with its virtual screen size.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	// The enabled roots, in the order they came up.
	public static List<UIRoot> list = new List<UIRoot>();

	// NGUI's default virtual screen.
	public int manualWidth = 1280;
	public int manualHeight = 720;

	// The height of the virtual screen in UI units. The game's roots keep a constant height (NGUI's
	// constrained scaling, fitted to the height), so it is the manual height whatever the device.
	public int activeHeight
	{
		get { return manualHeight; }
	}

	void OnEnable()
	{
		list.Add(this);
	}

	void OnDisable()
	{
		list.Remove(this);
	}
}
