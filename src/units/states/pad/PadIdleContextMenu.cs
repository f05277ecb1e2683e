
namespace units.states.pad
{
	/// <summary>
	/// The menu of a trade port's pad with no produce to collect: info and move.
	/// </summary>
	public class PadIdleContextMenu : ContextMenuController
	{
		public PadIdleContextMenu()
		{
		}

		protected override string[] getOptions()
		{
			return new string[]{ACTION_INFO, ACTION_MOVE};
		}
	}
}
