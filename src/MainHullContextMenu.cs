using UnityEngine;
using Engine;
using settings;
using world;

/// <summary>
/// The context menu of the command ship (the "MainHull" structure): besides the info it offers
/// the walls, which open the wall painting menu on it. handleWalls opens that menu directly.
/// </summary>
public class MainHullContextMenu : ContextMenuController
{
	public const string ACTION_WALLS = "ui:walls";

	protected override string[] getOptions()
	{
		return new string[] { ACTION_INFO, ACTION_WALLS };
	}

	/// <summary>
	/// Opens the wall painting menu on the command ship; nothing happens while the base has none.
	/// </summary>
	public static void handleWalls()
	{
		GameObject mainHull = ObjectManager.instance.getObject("MainHull", true);
		if (mainHull == null)
		{
			return;
		}
		StoredDataModule data = mainHull.GetComponent<StoredDataModule>();
		ObjectTemplate template = ObjectTemplate.getTemplate(data.Template);
		ContextMenuController.Create(mainHull, template, typeof(WallPaintingContextMenu));
	}
}
