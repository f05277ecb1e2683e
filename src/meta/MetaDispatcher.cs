namespace meta
{
	/// <summary>
	/// Events of the meta map's camera.
	/// </summary>
	public class MetaDispatcher
	{
		public delegate void onEvent();

		// Raised when the map's opening camera pan ends.
		public static onEvent OnPanComplete;
	}
}
