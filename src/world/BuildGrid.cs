using System.Collections.Generic;
using UnityEngine;
using combat;

/// <summary>
/// State of the building grid shared by the world's placement code and the range modules: the
/// cells found invalid by the last placement check (WorldGrid.validForBuild), and the object the
/// tutorial points at, whose range is shown as selected (Id) with the weapon it shows.
/// </summary>
public static class BuildGrid
{
	/// <summary>
	/// Extra footprint cells that failed the last placement check, as (x, z) grid cells.
	/// </summary>
	public static List<Vector2> InvalidCells = new List<Vector2>();

	private static WeaponTemplate s_tutorialWeapon;
	private static GameObject s_tutorialObject;

	/// <summary>
	/// The instance id of the object whose range is shown as selected, 0 for none.
	/// </summary>
	public static int Id
	{
		get { return s_tutorialObject != null ? s_tutorialObject.GetInstanceID() : 0; }
	}

	/// <summary>
	/// The tutorial shows the range of weapon on obj; null, null clears it.
	/// </summary>
	public static void SetTutorialData(WeaponTemplate weapon, GameObject obj)
	{
		s_tutorialWeapon = weapon;
		s_tutorialObject = obj;
	}
}
