using UnityEngine;
using combat;
using world;

namespace metaMap
{
	/// <summary>
	/// Hub of meta map events; handlers subscribe to the public delegates and the map raises them.
	/// </summary>
	public class MetaMapDispatcher
	{
		public static MetaMapDispatcher Instance = new MetaMapDispatcher();

		public delegate void onEvent();
		public delegate void onSectorEvent(GameObject sector);

		// The camera's moves between the world, zone and sector views.
		public onEvent OnZoneToSector;
		public onEvent OnSectorToZone;
		public onEvent OnZoneToWorld;
		public onEvent OnWorldToZone;

		public delegate void onDataEvent(object data);

		public onSectorEvent OnSectorTouchDown;
		public onSectorEvent OnSectorTouchUp;

		// The camera panned or zoomed.
		public onEvent OnPan;
		public onEvent OnZoom;

		public onEvent OnMapLoaded;
		// The map's textures are to be set again (the planet's, after they were unloaded).
		public onEvent OnResetTextures;
		// The player's meta status came from the server.
		public onEvent OnStatusUpdated;
		// A sector's state changed; the data is the sector's id.
		public onDataEvent OnSectorUpdated;
		// The selected sector's options are to be shown again, or the selection ended.
		public onEvent OnSectorOptions;
		public onEvent OnSelectedEnded;
		// The player leaves the meta map (for the home base, a visit or a battle).
		public onEvent OnLeave;

		public delegate void onThreatEvent(int targetID, int threatID);

		// A threat on a sector next to the player's (the target) starts or ends.
		public onThreatEvent OnAdjacentThreatStart;
		public onThreatEvent OnAdjacentThreatEnd;

		/// <summary>
		/// Tells the map's listeners that the player leaves it.
		/// </summary>
		public static void leave()
		{
			if (Instance.OnLeave != null)
			{
				Instance.OnLeave();
			}
		}

		/// <summary>
		/// The player attacks the enemy of a sector: the combat state takes the enemy, the sector
		/// and the kind of battle, the map is left and the enemy's base is scouted before the fight.
		/// </summary>
		public void OnAttack(int enemyId, int sectorId, CombatState.EType type)
		{
			CombatState.TargetUserId = enemyId;
			CombatState.MetaSectorId = sectorId;
			CombatState.Type = type;
			leave();
			LoadSceneInstance.LoadScene(LoadSceneInstance.ESceneType.Scout);
		}

		/// <summary>
		/// Tells the map's listeners that the player's meta status is fresh from the server (the map
		/// was built from it, or the enemies on it were read again).
		/// </summary>
		public static void statusUpdated()
		{
			if (Instance.OnStatusUpdated != null)
			{
				Instance.OnStatusUpdated();
			}
		}

		/// <summary>
		/// Shows the selected sector's options again (a popup over them closed).
		/// </summary>
		public static void sectorOptions()
		{
			if (Instance.OnSectorOptions != null)
			{
				Instance.OnSectorOptions();
			}
		}
	}
}
