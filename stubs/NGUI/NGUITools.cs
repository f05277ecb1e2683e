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
}
