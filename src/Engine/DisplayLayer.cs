using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A layer that shows a screen or popup. Callers add the cameras whose view is blurred behind it
/// and the objects to hide while it shows; the layer that builds the screen hands them on to its
/// blurred back buffer.
/// </summary>
public class DisplayLayer : Engine.Layer
{
	public List<Camera> AdditionalCameras = new List<Camera>();
	public List<GameObject> DisabledObjects = new List<GameObject>();
}
