namespace meta
{
	/// <summary>
	/// What this session knows of the player's state beyond his saved data: the level of his
	/// command ship (-1 until it is known), whether the server clamps battle points, and the
	/// resources the last invasion stole.
	/// </summary>
	public class SessionStatus
	{
		public static int CommandShipLevel = -1;

		/// <summary>
		/// Set from the session start payload.
		/// </summary>
		public static bool CLAMP_BATTLE_POINTS = false;

		/// <summary>
		/// Cleared once the inbox has been read.
		/// </summary>
		public static int[] LastResourcesStolen = null;
	}
}
