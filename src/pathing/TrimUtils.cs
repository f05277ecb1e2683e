namespace pathing
{
	/// <summary>
	/// Helpers that trim paths. PlayerControlledAI names it (its TrimUtils alias) but calls none
	/// of it yet.
	/// </summary>
	public static class TrimUtils
	{
	}
}
