namespace pathing
{
	/// <summary>
	/// A path of the pathing system. PlayerAI and PlayerControlledAI name it (their Path alias)
	/// but use none of it yet; paths are handed around as PathManager gives them.
	/// </summary>
	public class Path
	{
	}
}
