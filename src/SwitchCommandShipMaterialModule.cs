using UnityEngine;

/// <summary>
/// Sits on a command ship prefab that looks different while an enemy base is scouted: its
/// ScoutMaterial, set on the prefab, replaces the materials of the ship's renderers. A ship
/// without the module keeps its own look.
/// </summary>
public class SwitchCommandShipMaterialModule : MonoBehaviour
{
	public Material ScoutMaterial;

	public static void FindAndReplaceMaterialForCommandShip(Transform root)
	{
		foreach (SwitchCommandShipMaterialModule module in root.GetComponentsInChildren<SwitchCommandShipMaterialModule>())
		{
			module.replaceMaterials();
		}
	}

	private void replaceMaterials()
	{
		if (ScoutMaterial == null)
		{
			return;
		}
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
		{
			r.material = ScoutMaterial;
		}
	}
}
