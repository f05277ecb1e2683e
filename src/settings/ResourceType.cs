namespace settings
{
	/// <summary>
	/// Resource indices as the merit rewards name them: merit is paid out as influence.
	/// </summary>
	public static class ResourceType
	{
		public const int Merit = world.Player.RESOURCE_INFLUENCE;
	}
}
