namespace world.wall
{
	/// <summary>
	/// The entry to painting walls on the base: the world's layers give way to the wall painting
	/// input, and the wall painting menu opens (on the wall type WallPaintingContextMenu.TYPE or
	/// STARTING_TYPE names).
	/// </summary>
	public static class Base
	{
		public static void CreateWallPaintingLayers()
		{
			Engine.LayerManager.Current.removeAll();
			Engine.LayerManager.Current.addLayer(new WaitForGroundStart());

			ContextMenuController.Create(null, null, typeof(WallPaintingContextMenu));
		}
	}
}
