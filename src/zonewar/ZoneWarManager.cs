using UnityEngine;

using world;

namespace zonewar
{
	/// <summary>
	/// Holds the zone war's state for the home base and runs it each frame. A player without an
	/// alliance plays the zone war alone, in the sandbox. The defense scores add up the score of
	/// the defenses built on the player's base and on the base being visited, as the bases load.
	/// The state itself (ZoneWarState) is kept by the part of this class in
	/// ZoneWarManager.State.cs.
	/// </summary>
	public partial class ZoneWarManager
	{
		private static ZoneWarManager s_instance;

		/// <summary>
		/// The defense score of the player's own base.
		/// </summary>
		public static int LocalPlayerDefenseScore;

		/// <summary>
		/// The defense score of the base being visited or attacked.
		/// </summary>
		public static int TargetPlayerDefenseScore;

		public static ZoneWarManager Instance
		{
			get { return s_instance; }
		}

		/// <summary>
		/// True when the player has no alliance, so the zone war runs in the single-player sandbox.
		/// </summary>
		public static bool SinglePlayer
		{
			get
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				return player == null || string.IsNullOrEmpty(player.Alliance);
			}
		}

		/// <summary>
		/// Starts the zone war from the server's state; null starts it in its schedule.
		/// </summary>
		public static void Init(object data)
		{
			if (s_instance == null)
			{
				s_instance = new ZoneWarManager();
			}
			s_instance.startState(data);
		}

		public static void Update(float time)
		{
			if (s_instance != null)
			{
				s_instance.updateState(time);
			}
		}

		partial void startState(object data);

		partial void updateState(float time);
	}
}
