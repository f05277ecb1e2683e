using System.Collections.Generic;

namespace combat
{
	/// <summary>
	/// The result of the fight just fought, as the server answered its transaction: Complete once
	/// it has answered; whether it was won, the XP (and the battle points added to it), the rating
	/// won or lost, the merits earned by name, and the items won with their counts.
	/// </summary>
	public static class CombatComplete
	{
		public static bool Complete;
		public static bool Win;
		public static int Xp;
		public static int AdditionalBattlePoints;
		public static int Rating;
		public static Dictionary<string, float> Merit = new Dictionary<string, float>();
		public static Dictionary<string, int> Rewards;

		/// <summary>
		/// All merits earned, added up.
		/// </summary>
		public static float TotalMerit
		{
			get
			{
				float total = 0f;
				foreach (float merit in Merit.Values)
					total += merit;
				return total;
			}
		}
	}
}
