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
	/// Opens the wall painting (its menu and the painting input) on the walls the base has; nothing
	/// happens while it has none.
	/// </summary>
	public static void handleWalls()
	{
		if (Player.getPlayer(UserSerialization.ELocation.Home).getAvailableWalls().Count == 0)
		{
			return;
		}
		world.wall.Base.CreateWallPaintingLayers();
	}
}
