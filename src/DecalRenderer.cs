using UnityEngine;

/// <summary>
/// Sits on the main camera and shows the ground decals (the "Decal" objects that DecalManager
/// makes) while decal rendering is on. ENABLED turns it off for every camera, while a full-screen
/// window covers the world; disabling the behaviour turns it off for its camera, as the combat
/// cinematic does.
/// </summary>
public class DecalRenderer : MonoBehaviour
{
	public const string DECAL_NAME = "Decal";

	public static bool ENABLED = true;

	private bool m_shown = true;

	void OnEnable()
	{
		show(ENABLED);
	}

	void OnDisable()
	{
		show(false);
	}

	void LateUpdate()
	{
		if (ENABLED != m_shown)
		{
			show(ENABLED);
		}
	}

	private void show(bool visible)
	{
		m_shown = visible;
		foreach (Object o in FindObjectsOfType(typeof(MeshRenderer)))
		{
			MeshRenderer renderer = (MeshRenderer)o;
			if (renderer.gameObject.name == DECAL_NAME)
			{
				renderer.enabled = visible;
			}
		}
	}
}
