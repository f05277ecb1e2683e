using System.Collections.Generic;
using UnityEngine;
using net;
using settings;
using utils;
using world;

namespace combat.replay
{
	/// <summary>
	/// The record of a battle, made at the start of a live battle and played back in replay mode:
	/// the attacker's mechs with their damage and reinforcement flags, the attacker's player blob,
	/// the defender's world blob and the attacker's stats at the start. The battle clock runs with
	/// updateTime; the events of the fight (camera moves, abilities, ...) are recorded with
	/// addEvent at the clock's time, and played back with execute once the clock reaches them.
	/// play fetches a stored replay by its code from the server and loads the combat scene with it.
	/// </summary>
	public class Replay
	{
		public const int VERSION = 2;
		private const float FADE_TIME = 0.4f;
		// The kinds of the orders given by the player's input (WorldInput.update, in the phase's update).
		private static readonly List<string> ORDERS = new List<string> { "move", "abilityStart", "ability" };

		public int Version = VERSION;
		public List<Mech> Mechs;
		public List<bool> Reinforcments;
		public object PlayerBlob;
		public object Blob;
		public string AttackerAllianceInsignia;
		public Dictionary<string, object> Stats = new Dictionary<string, object>();
		public float Time = 0f;

		private List<float> m_eventTimes = new List<float>();
		private List<combat.Event> m_events = new List<combat.Event>();
		private int m_nextEvent = 0;

		public Replay(int numMechs)
		{
			Mechs = new List<Mech>(numMechs);
			Reinforcments = new List<bool>(numMechs);
		}

		public void addMech(Mech mech, bool reinforcement)
		{
			Mechs.Add(mech);
			Reinforcments.Add(reinforcement);
		}

		/// <summary>
		/// Records the attacker's command rank, rating and alliance as they stand at the start, and the
		/// target's name and command rank as its panel shows them.
		/// </summary>
		public void setStats()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			Stats["rank"] = player.CommandRank;
			Stats["rating"] = player.Rating;
			Stats["alliance"] = player.Alliance;
			Stats["targetName"] = CombatState.TargetUserName;
			Stats["targetRank"] = CombatState.TargetCommandRank;
		}

		public void updateTime(float time)
		{
			Time += time;
		}

		public void addEvent(combat.Event e)
		{
			m_eventTimes.Add(Time);
			m_events.Add(e);
		}

		/// <summary>
		/// Plays the recorded events that are due, in the order they were recorded; with orders false, only
		/// those before the first order of the player (ORDERS), which the live fight gave after its units' pass.
		/// </summary>
		public void execute(bool orders = true)
		{
			while (m_nextEvent < m_events.Count && m_eventTimes[m_nextEvent] <= Time && (orders || !ORDERS.Contains(m_events[m_nextEvent].save()[0].ToString())))
			{
				combat.Event e = m_events[m_nextEvent];
				++m_nextEvent;
				e.execute();
			}
		}

		/// <summary>
		/// Fetches the replay stored under code (for the user userId, or -1 for the one who shared
		/// it) and starts it. source tells where it was opened from, for the stats.
		/// </summary>
		public static void play(string code, int userId, string source)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("code", code);
			args.Add("uid", userId);
			args.Add("src", source);

			ResponsePromise promise = CYTATEC.instance.call("replay", "get", args);
			promise.onSuccess = (object data) =>
			{
				Replay replay = load(data as Dictionary<string, object>);
				if (replay == null)
				{
					onUnavailable();
					return;
				}
				CombatState.Replay = replay;
				CombatState.Mode = CombatState.EMode.Replay;
				rendering.FullScreenFade.FadeOut(LoadSceneInstance.COMBAT_SCENE, FADE_TIME, true);
			};
			promise.onFailure = (int error) =>
			{
				Engine.Logger.Crash("replay " + code + " failed: " + error);
				onUnavailable();
			};
		}

		/// <summary>
		/// The record as the server keeps it, which load reads back: the version, the mechs, the
		/// blobs, the insignia, the stats ("s") and the events kept ("e"), each [time, kind, fields...].
		/// </summary>
		public Dictionary<string, object> save()
		{
			List<object> mechs = new List<object>();
			for (int i = 0; i < Mechs.Count; ++i)
			{
				mechs.Add(new Dictionary<string, object> { { "id", Mechs[i].Id }, { "t", Mechs[i].Template.Id }, { "d", Mechs[i].Damage }, { "r", Reinforcments[i] } });
			}
			List<object> events = new List<object>();
			for (int i = 0; i < m_events.Count; ++i)
			{
				List<object> fields = m_events[i].save();
				if (fields != null)
				{
					fields.Insert(0, m_eventTimes[i]);
					events.Add(fields);
				}
			}
			return new Dictionary<string, object>
			{
				{ "v", Version }, { "m", mechs }, { "p", PlayerBlob }, { "b", Blob }, { "i", AttackerAllianceInsignia }, { "s", Stats }, { "e", events },
			};
		}

		/// <summary>
		/// A replay from the server's record: "m" the mechs (id, template, damage, reinforcement),
		/// "p" the player blob, "b" the world blob, "i" the insignia, "v" the version, "s" the stats
		/// and "e" the events at their times. Null when the record has no mechs or names a mech
		/// template that is not in the config.
		/// </summary>
		public static Replay load(Dictionary<string, object> data)
		{
			if (data == null || !(data.ContainsKey("m") && data["m"] is List<object>))
			{
				return null;
			}
			List<object> mechs = (List<object>)data["m"];
			Replay replay = new Replay(mechs.Count);
			foreach (object entry in mechs)
			{
				Dictionary<string, object> m = entry as Dictionary<string, object>;
				MechTemplate template;
				if (m == null || !MechTemplate.Templates.TryGetValue(m["t"].ToString(), out template))
				{
					return null;
				}
				Mech mech = new Mech();
				mech.Id = m["id"].ToString();
				mech.Template = template;
				mech.Damage = m.ContainsKey("d") ? System.Convert.ToSingle(m["d"]) : 0f;
				replay.addMech(mech, m.ContainsKey("r") && System.Convert.ToBoolean(m["r"]));
			}
			replay.PlayerBlob = data.ContainsKey("p") ? data["p"] : null;
			replay.Blob = data.ContainsKey("b") ? data["b"] : null;
			replay.AttackerAllianceInsignia = data.ContainsKey("i") && data["i"] != null ? data["i"].ToString() : null;
			replay.Version = data.ContainsKey("v") ? System.Convert.ToInt32(data["v"]) : 1;
			if (data.ContainsKey("s") && data["s"] is Dictionary<string, object>)
			{
				replay.Stats = (Dictionary<string, object>)data["s"];
			}
			foreach (object entry in data.ContainsKey("e") && data["e"] is List<object> ? (List<object>)data["e"] : new List<object>())
			{
				List<object> e = (List<object>)entry;
				replay.m_eventTimes.Add(System.Convert.ToSingle(e[0]));
				replay.m_events.Add(new Saved(e));
			}
			return replay;
		}

		/// <summary>
		/// An event of a loaded record, as its save wrote it after the time: its kind, then its fields.
		/// It is made into its event when it is due, once the units that it names by their game ids
		/// stand in the replay.
		/// </summary>
		private class Saved : combat.Event
		{
			private List<object> m_fields;

			public Saved(List<object> fields)
			{
				m_fields = fields;
			}

			public override void execute()
			{
				loadEvent(m_fields).execute();
			}

			public override List<object> save()
			{
				return m_fields.GetRange(1, m_fields.Count - 1);
			}
		}

		private static combat.Event loadEvent(List<object> e)
		{
			Engine.ObjectManager objects = Engine.ObjectManager.instance;
			switch (e[1].ToString())
			{
				case "start":
					return new Start(vector(e, 2));
				case "camera":
					return new CameraMove(vector(e, 2));
				case "move":
					return new Move(objects.getMechUnityId(System.Convert.ToInt32(e[2])), vector(e, 3));
				case "abilityStart":
					return new AbilityStart(objects.getMechUnityId(System.Convert.ToInt32(e[2])));
				case "blinkReturn":
					return new BlinkReturn(objects.getMechUnityId(System.Convert.ToInt32(e[2])), System.Convert.ToBoolean(e[3]));
				case "ability":
					List<combat.AbilityTarget> targets = new List<combat.AbilityTarget>();
					for (int i = 4; i < e.Count; ++i)
					{
						List<object> t = (List<object>)e[i];
						targets.Add(new combat.AbilityTarget { objId = unitId(t[0].ToString()), position = vector(t, 1) });
					}
					return new AbilityExecute(objects.getMechUnityId(System.Convert.ToInt32(e[2])), targets, System.Convert.ToBoolean(e[3]));
				case "crit":
					return new Crit(unitId(e[2].ToString()), unitId(e[3].ToString()));
				case "quit":
					return new Quit();
				default: // "sync"
					return new Sync();
			}
		}

		/// <summary>
		/// A unit of the fight as a record keeps it, the same in every run: a mech by its place in the
		/// line-up ("m" and its game id), else a structure of the base by its number there ("s" and its
		/// game id).
		/// </summary>
		public static string unitKey(int id)
		{
			int mech = Engine.ObjectManager.instance.getMechGameId(id);
			return mech != -1 ? "m" + mech : "s" + Engine.ObjectManager.instance.getGameId(id);
		}

		// The unit of this run that a record's key names.
		private static int unitId(string key)
		{
			int id = System.Convert.ToInt32(key.Substring(1));
			return key[0] == 'm' ? Engine.ObjectManager.instance.getMechUnityId(id) : Engine.ObjectManager.instance.getUnityId(id);
		}

		// The three numbers of a place, from the index given.
		private static Vector3 vector(List<object> fields, int index)
		{
			return new Vector3(System.Convert.ToSingle(fields[index]), System.Convert.ToSingle(fields[index + 1]), System.Convert.ToSingle(fields[index + 2]));
		}

		private static void onUnavailable()
		{
			// The world left for the replay (WorldDispatcher.leavingWorld) is the player's again.
			if (WorldGrid.instance != null)
			{
				WorldGrid.instance.Disposing = false;
			}
			if (Engine.LayerManager.Current == null)
			{
				return;
			}
			Engine.BannerLayer banner = new Engine.BannerLayer(Localizer.lookup("notices", "replay_unavailable"));
			banner.Header = Localizer.lookup("notices", "replay_unavailableHeader");
			banner.AdditionalCameras.Add(utils.NGUIUtils.UiCam);
			Engine.LayerManager.Current.addLayer(banner);
		}
	}
}
