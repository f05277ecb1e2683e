namespace combat
{
	/// <summary>
	/// Helpers for the support powers of a fight. The units name it (PlayerControlledAI's
	/// SupportUtils alias) but call none of it yet.
	/// </summary>
	public static class SupportUtils
	{
	}
}
