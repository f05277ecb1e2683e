namespace world.repair
{
	/// <summary>
	/// Repairs the home base's destroyed walls: they stand again (the wall manager answers the
	/// repair event for every destroyed wall) and the walls are saved and sent to the server.
	/// </summary>
	public static class Repair
	{
		public static void startRepair()
		{
			if (WorldDispatcher.instance.OnObjectRepair != null)
			{
				WorldDispatcher.instance.OnObjectRepair(0);
			}

			UserSerialization.save();
			rpc.World.walls(WallManager.Instance.serializeWalls(), WallManager.Instance.serializeDestroyedWalls());
		}
	}
}
