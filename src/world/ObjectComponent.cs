namespace world
{
	/// <summary>
	/// A component fitted to a world object (named by SettingsReader).
	/// </summary>
	public class ObjectComponent
	{
	}
}
