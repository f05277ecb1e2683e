// Stand-in for the NGUI UI library: NGUITools, helpers on objects.
using UnityEngine;

public static class NGUITools
{
	// An instantiated copy of the prefab under the parent, at its origin, on the parent's layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab);
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	// The first T on the object or up its parents; none is made where there is none.
	public static T FindInParents<T>(Transform trans) where T : Component
	{
		return trans != null ? trans.GetComponentInParent<T>() : null;
	}

	public static T AddMissingComponent<T>(this GameObject go) where T : Component
	{
		T comp = go.GetComponent<T>();
		return comp != null ? comp : go.AddComponent<T>();
	}

	// The object of the UIRoot above, or the top of the hierarchy when there is none.
	public static GameObject GetRoot(GameObject go)
	{
		UIRoot root = FindInParents<UIRoot>(go.transform);
		return root != null ? root.gameObject : go.transform.root.gameObject;
	}

	// A box collider around the object's widgets, so that it takes clicks.
	public static BoxCollider AddWidgetCollider(GameObject go)
	{
		BoxCollider box = AddMissingComponent<BoxCollider>(go);
		UpdateWidgetCollider(go);
		return box;
	}

	// Fits the object's box collider to the box around its widgets.
	public static void UpdateWidgetCollider(GameObject go)
	{
		BoxCollider box = go.GetComponent<BoxCollider>();
		if (box != null)
		{
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(go.transform, go.transform);
			box.center = b.center;
			box.size = new Vector3(b.size.x, b.size.y, 0f);
		}
	}

	// Plays the clip on a source on the main camera (nothing is heard).
	public static AudioSource PlaySound(AudioClip clip, float volume)
	{
		Camera cam = Camera.main;
		if (clip == null || cam == null)
		{
			return null;
		}
		AudioSource source = AddMissingComponent<AudioSource>(cam.gameObject);
		source.clip = clip;
		source.volume = volume;
		source.Play();
		return source;
	}

	// The first enabled camera that draws the layer.
	public static Camera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		foreach (Object o in Object.FindObjectsOfType(typeof(Camera)))
		{
			Camera cam = (Camera)o;
			if (cam.enabled && (cam.cullingMask & mask) != 0)
			{
				return cam;
			}
		}
		return null;
	}
}
