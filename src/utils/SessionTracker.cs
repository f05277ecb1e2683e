using UnityEngine;

using Platform;

namespace utils
{
	/// <summary>
	/// Keeps the player's play time and what the session earned. The session start gives the time
	/// spent in the game, at the command rank and at the tier (seconds) as the server counted them;
	/// the time of this session is added to them. Influence earned from defenses and objectives, and
	/// resources collected on the base, are added up and each gain is reported to tracking.
	/// </summary>
	public class SessionTracker
	{
		private static long s_timeInGame;
		private static long s_timeAtCommandRank;
		private static long s_timeAtTier;
		private static float s_sessionStart;
		private static bool s_initialized;

		private static int s_phazonFromBase;
		private static int s_creditsFromBase;
		private static int s_influenceFromDefenses;
		private static int s_influenceFromObjectives;

		public static void init(long timeInGame, long timeAtCommandRank, long timeAtTier)
		{
			s_timeInGame = timeInGame;
			s_timeAtCommandRank = timeAtCommandRank;
			s_timeAtTier = timeAtTier;
			s_sessionStart = Time.realtimeSinceStartup;
			s_initialized = true;
		}

		/// <summary>
		/// Forgets the session, when the client logs in again.
		/// </summary>
		public static void reset()
		{
			s_timeInGame = 0;
			s_timeAtCommandRank = 0;
			s_timeAtTier = 0;
			s_sessionStart = 0f;
			s_initialized = false;

			s_phazonFromBase = 0;
			s_creditsFromBase = 0;
			s_influenceFromDefenses = 0;
			s_influenceFromObjectives = 0;
		}

		/// <summary>
		/// Seconds played, over all sessions and this one.
		/// </summary>
		public static long getTimeInGame()
		{
			return s_timeInGame + sessionSeconds();
		}

		public static void currencyEarnedFromBase(int phazon, int credits)
		{
			if (phazon > 0)
			{
				s_phazonFromBase += phazon;
				FlareTracking.track_currency_given(phazon, "phazon_base");
			}
			if (credits > 0)
			{
				s_creditsFromBase += credits;
				FlareTracking.track_currency_given(credits, "credits_base");
			}
		}

		public static void currencyEarnedFromDefenses(int influence)
		{
			s_influenceFromDefenses += influence;
			FlareTracking.track_currency_given(influence, "influence_defense");
		}

		public static void currencyEarnedFromObjectives(int influence)
		{
			s_influenceFromObjectives += influence;
			FlareTracking.track_currency_given(influence, "influence_objective");
		}

		private static long sessionSeconds()
		{
			if (!s_initialized)
			{
				return 0;
			}
			return (long)(Time.realtimeSinceStartup - s_sessionStart);
		}
	}
}
