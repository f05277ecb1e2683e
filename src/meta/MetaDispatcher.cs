namespace meta
{
	/// <summary>
	/// Events of the meta game; handlers subscribe to the static delegates and the meta map raises them.
	/// </summary>
	public class MetaDispatcher
	{
		public delegate void onEvent();

		public static onEvent OnPanComplete;
	}
}
