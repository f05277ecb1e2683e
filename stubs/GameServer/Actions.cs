// Stand-in for the game's server: the actions of the client's rpc classes, each computed from the
// request and the player's stored state, answered with what the caller reads from the reply. A
// player is the record of Players ("data" holds the blob: player, world, meta). An action the
// stand-in does not know, or a request it cannot take, is refused with an error code.
using System;
using System.Collections.Generic;

namespace GameServer
{
	public sealed class Actions
	{
		// A request refused with an error code, answered as {"e":code}.
		public sealed class Refused : Exception
		{
			public readonly int Code;

			public Refused(int code) : base("refused: " + code)
			{
				Code = code;
			}
		}

		// the services' own failure, which their rpc classes turn into onFailure
		const int ERROR_FAILURE = 200;
		const int RESOURCE_INFLUENCE = 2;

		delegate object Action(Dictionary<string, object> player, Dictionary<string, object> args);

		readonly Players m_players;
		readonly Dictionary<string, object> m_settings;
		readonly Dictionary<string, Action> m_actions;

		// config: the config document that the client loads (its "settings" give the prices).
		public Actions(Players players, Dictionary<string, object> config)
		{
			m_players = players;
			m_settings = (Dictionary<string, object>)config["settings"];
			m_actions = new Dictionary<string, Action>
			{
				{ "user/read", Read },
				{ "user/rename", Rename },
				{ "user/update_from_inbox", UpdateFromInbox },
				{ "meta/set", (p, a) => Save(p, "meta", a["data"]) },
				{ "world/walls", (p, a) => SaveWorld(p, "w", a["w"], "dw", a["dw"]) },
				{ "world/set_mech_markers", (p, a) => SaveWorld(p, "mm", a["mm"]) },
				{ "tutorial/bubble", Bubble },
				{ "boosts/remove", RemoveBoosts },
			};
		}

		public object Run(string call, Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Action action;
			if (!m_actions.TryGetValue(call, out action))
			{
				throw new Refused(Rpc.ERROR_MALFORMED_REQUEST);
			}
			return action(player, args);
		}

		// The saved blob of the user asked for, as UserSerialization.load reads it.
		object Read(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			int id = Convert.ToInt32(args["id"]);
			Dictionary<string, object> user = id == Convert.ToInt32(player["id"]) ? player : m_players.Load(id);
			if (user == null)
			{
				throw new Refused(Rpc.ERROR_UNKNOWN_USER);
			}
			return new Dictionary<string, object> { { "id", user["id"] }, { "name", user["name"] }, { "data", user["data"] } };
		}

		// A new name costs settings.RenameCost influence (100 when the config gives none); the
		// answer is the name kept, trimmed, with the resources left.
		object Rename(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			string name = args["name"].ToString().Trim();
			int cost = m_settings.ContainsKey("RenameCost") ? Convert.ToInt32(m_settings["RenameCost"]) : 100;
			List<object> resources = (List<object>)Blob(player, "player")["r"];
			if (name.Length == 0 || Convert.ToInt64(resources[RESOURCE_INFLUENCE]) < cost)
			{
				throw new Refused(ERROR_FAILURE);
			}
			resources[RESOURCE_INFLUENCE] = Convert.ToInt64(resources[RESOURCE_INFLUENCE]) - cost;
			player["name"] = name;
			return new Dictionary<string, object> { { "name", name }, { "r", resources } };
		}

		// The state the client reached after applying its inbox: resources, tier points, tutorial
		// and rating, kept as they are sent.
		object UpdateFromInbox(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> blob = Blob(player, "player");
			foreach (string key in new[] { "r", "p", "t", "rt" })
			{
				blob[key] = args[key];
			}
			return true;
		}

		// Marks the tutorial's speech bubble of that id as shown or not (a bit of "bb").
		object Bubble(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> blob = Blob(player, "player");
			int bits = blob.ContainsKey("bb") ? Convert.ToInt32(blob["bb"]) : 0;
			int bit = 1 << (Convert.ToInt32(args["id"]) & 31);
			blob["bb"] = (bool)args["shown"] ? bits | bit : bits & ~bit;
			return true;
		}

		// Drops the expired boosts from the player's boosts ("b", keyed by boost).
		object RemoveBoosts(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> boosts = Blob(player, "player").ContainsKey("b") ? Blob(player, "player")["b"] as Dictionary<string, object> : null;
			foreach (object id in (List<object>)args["ids"])
			{
				boosts?.Remove(id.ToString());
			}
			return true;
		}

		static object Save(Dictionary<string, object> player, string part, object value)
		{
			((Dictionary<string, object>)player["data"])[part] = value;
			return true;
		}

		static object SaveWorld(Dictionary<string, object> player, params object[] pairs)
		{
			Dictionary<string, object> world = Blob(player, "world");
			for (int i = 0; i < pairs.Length; i += 2)
			{
				world[(string)pairs[i]] = pairs[i + 1];
			}
			return true;
		}

		// A part of the player's blob (player, world or meta), made empty when it is not there yet.
		static Dictionary<string, object> Blob(Dictionary<string, object> player, string part)
		{
			Dictionary<string, object> data = (Dictionary<string, object>)player["data"];
			if (!(data.ContainsKey(part) && data[part] is Dictionary<string, object>))
			{
				data[part] = new Dictionary<string, object>();
			}
			return (Dictionary<string, object>)data[part];
		}
	}
}
