namespace world.wall
{
	/// <summary>
	/// The entry to painting walls on the base: the world's layers give way to the wall painting
	/// input, and the wall painting menu opens (on the wall type WallPaintingContextMenu.TYPE or
	/// STARTING_TYPE names). A tap on a wall of the base opens its menu.
	/// </summary>
	public static class Base
	{
		public static void CreateWallPaintingLayers()
		{
			Engine.LayerManager.Current.removeAll();
			Engine.LayerManager.Current.addLayer(new WaitForGroundStart());

			ContextMenuController.Create(null, null, typeof(WallPaintingContextMenu));
		}

		/// <summary>
		/// The wall's sensor (the object of its cell) opens the wall's menu when tapped, unless the
		/// walls are being painted.
		/// </summary>
		public static void listen(UnityEngine.GameObject sensor)
		{
			UIButton button = sensor.AddComponent<UIButton>();
			EventDelegate.Set(button.onClick, () => openMenu(sensor));
		}

		private static void openMenu(UnityEngine.GameObject sensor)
		{
			UnityEngine.Vector3 pos = sensor.transform.position;
			string id = null;
			if (ContextMenuController.isMenuOpen(typeof(WallPaintingContextMenu)) || !WallManager.Instance.wallExists((int)pos.x, (int)pos.z, ref id))
			{
				return;
			}
			string template = Player.getPlayer(UserSerialization.ELocation.Home).getWallTemplate(id);
			ContextMenuController.Create(sensor, settings.ObjectTemplate.Templates[template], typeof(WallContextMenu));
		}
	}
}
