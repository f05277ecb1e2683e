namespace world
{
	/// <summary>
	/// The player's workers (the builders that put up and upgrade structures). The code only
	/// names the type (PlayerControlledAI's using alias); it has no members yet.
	/// </summary>
	public class WorkerData
	{
		public WorkerData()
		{
		}
	}
}
