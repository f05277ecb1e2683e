using System.Collections.Generic;
using UnityEngine;
using world;

namespace combat
{
	/// <summary>
	/// The battle's state. The static part is set before the combat scene loads (who is attacked,
	/// with which mechs, in which mode) and read by the phases, the HUD and the units; the instance
	/// holds what one fight collects and lives from create to destroy.
	/// </summary>
	public class CombatState
	{
		public enum EMode
		{
			Live,
			Visit,
			Scout,
			Replay,
			Play,
			Battle,
			Tutorial
		}

		public enum EType
		{
			Default,
			Threat,
			Arena,
			Coop_Battle,
			TestDefences
		}

		public enum EPhaseState
		{
			NotActive,
			Deploy,
			Active
		}

		public enum ESource
		{
			None,
			Sector
		}

		/// <summary>
		/// Records that a rig took the part of the attack and whether it was lost.
		/// </summary>
		public class InvadingMech
		{
			public Mech Mech;
			public GameObject Object;
			public bool Killed;
		}

		/// <summary>
		/// A share of resources the fight pays beside the loot (an alliance's payout), by resource
		/// index, with the locale key ("table:key") of its label.
		/// </summary>
		public class AdditionalResource
		{
			public int ResourceType;
			public float Amount;
			public string Locale;
		}

		/// <summary>
		/// Abilities' hits per target, with the time of the last hit, so that bonuses for hitting the
		/// same target again can be told apart. Old entries are dropped in update.
		/// </summary>
		public class AbilityHits
		{
			private const float HISTORY_TIME = 10f;

			private float m_time;
			private Dictionary<int, Dictionary<int, float>> m_history = new Dictionary<int, Dictionary<int, float>>();

			public void addToHistory(int owner, int target)
			{
				Dictionary<int, float> targets;
				if (!m_history.TryGetValue(owner, out targets))
				{
					targets = new Dictionary<int, float>();
					m_history[owner] = targets;
				}
				targets[target] = m_time;
			}

			public bool inHistory(int owner, int target)
			{
				Dictionary<int, float> targets;
				return m_history.TryGetValue(owner, out targets) && targets.ContainsKey(target);
			}

			public void update(float time)
			{
				m_time += time;
				foreach (Dictionary<int, float> targets in m_history.Values)
				{
					List<int> old = new List<int>();
					foreach (KeyValuePair<int, float> pair in targets)
					{
						if (m_time - pair.Value > HISTORY_TIME)
							old.Add(pair.Key);
					}
					foreach (int id in old)
						targets.Remove(id);
				}
			}
		}

		// The fight ----------------------------------------------------------------------------
		public static CombatState instance;

		public static EMode Mode = EMode.Live;
		public static EType Type = EType.Default;
		public static ESource Source = ESource.None;
		public static EPhaseState PhaseState = EPhaseState.NotActive;

		/// <summary>0 is the player's home; another value is the location of the target.</summary>
		public static int Location;
		public static int MetaSectorId = -1;
		/// <summary>The keys the sector fought for moves to on a win and on a loss; null outside a sector's fight.</summary>
		public static string[] SectorResults;
		public static bool Restarting;
		public static bool Bot;

		public static int TargetUserId;
		public static string TargetUserName;
		public static int TargetRating;
		public static int TargetCommandRank;
		public static world.alliance.AllianceInfo TargetAllianceInfo;

		public static List<Mech> Mechs = new List<Mech>();
		/// <summary>Indexed in step with Mechs: true for a mech held back as reinforcement.</summary>
		public static List<bool> ReinforcementState = new List<bool>();
		public static settings.Tutorial.InitialTarget TutorialTarget;
		public static combat.replay.Replay Replay;

		public static bool HasPowerBuilding;
		public static int PowerQueueSize;

		public static Dictionary<string, float> DamageLog = new Dictionary<string, float>();
		public static Dictionary<string, List<int>> DamageRecord = new Dictionary<string, List<int>>();

		// This fight's record ------------------------------------------------------------------
		public Dictionary<int, int> ReinforcementMapping = new Dictionary<int, int>();
		public Dictionary<string, long> DeployTimes = new Dictionary<string, long>();
		public List<string> PowersUsed = new List<string>();
		public AbilityHits AbilityHistory = new AbilityHits();
		public Dictionary<int, InvadingMech> InvadingMechs = new Dictionary<int, InvadingMech>();
		public List<AdditionalResource> AdditionalResources = new List<AdditionalResource>();
		public CombatResources CombatResources = new CombatResources();

		public string DeployedId;
		/// <summary>The rig deployed last, whose power cell the next sync reports; DeployedVal tells whether the cell came from the inventory.</summary>
		public bool DeployedVal;
		public int CurrentPowerId;
		public int UnitScore;
		public float DamagePercent;
		public int CreditsDockAttackRewards;
		public int CreditsDockAttackCount;
		/// <summary>The player's resources when the fight began, by resource index.</summary>
		public int[] StartingResources = new int[Player.RESOURCE_COUNT];
		/// <summary>The target's structures that hold each resource, by resource index.</summary>
		public int[] ResourceStructures = new int[Player.RESOURCE_COUNT];

		public bool RecordVideo;
		public bool RecordAudio;

		/// <summary>
		/// Starts the record of a fight: the player's resources as they are now, and empty damage
		/// logs.
		/// </summary>
		public static CombatState create()
		{
			instance = new CombatState();
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			if (player != null)
			{
				for (int i = 0; i < Player.RESOURCE_COUNT; ++i)
				{
					instance.StartingResources[i] = player.getResource(i);
				}
			}
			DamageLog.Clear();
			DamageRecord.Clear();
			PhaseState = EPhaseState.NotActive;
			return instance;
		}

		public static void destroy()
		{
			instance = null;
			Restarting = false;
		}

		public void addInvadingMech(Mech mech, GameObject obj, bool killed)
		{
			InvadingMech entry;
			if (!InvadingMechs.TryGetValue(obj.GetInstanceID(), out entry))
			{
				entry = new InvadingMech();
				entry.Mech = mech;
				entry.Object = obj;
				InvadingMechs[obj.GetInstanceID()] = entry;
			}
			entry.Killed = killed;
		}

		// Mode ---------------------------------------------------------------------------------
		public static bool ScoutMode()
		{
			return Mode == EMode.Scout || Mode == EMode.Visit;
		}

		/// <summary>
		/// A fight against a member of the player's alliance, to try the member's defences.
		/// </summary>
		public static bool isTestingDefences()
		{
			return Type == EType.TestDefences;
		}

		/// <summary>
		/// A test of defences changes neither side, so its outcome is not stored.
		/// </summary>
		public static bool shouldStoreState()
		{
			return !isTestingDefences() && Mode != EMode.Replay;
		}

		/// <summary>
		/// Rigs spend power cells to enter a real attack; tutorials, tests and replays spend none.
		/// </summary>
		public static bool shouldUsePowerCells()
		{
			return settings.ClientSettings.POWER_CELLS && TutorialTarget == null &&
				(Mode == EMode.Live || Mode == EMode.Battle) && !isTestingDefences();
		}

		public static string getMusic()
		{
			switch (Type)
			{
				case EType.Threat:
					return "threatMusic";
				case EType.Arena:
					return "arenaMusic";
				default:
					return "combatMusic";
			}
		}
	}
}
