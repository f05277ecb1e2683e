namespace Platform
{
	/// <summary>
	/// The game's wrapper of the Play Game Services plug-in.
	/// </summary>
	public class PlayGameServicesManager
	{
		public static bool loggedIn { get { return Prime31.PlayGameServices.isSignedIn(); } }
	}
}
