// Stand-in for the game's server: the "world" service's changes to the home base's structures
// (rpc/World.cs), kept in the world blob's entries as WorldSerializer saves them (game id "i",
// template index "t", position "p", state "s").
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public sealed partial class Actions
	{
		void AddWorld()
		{
			m_actions["world/sell"] = SellStructure;
			m_actions["world/move"] = (p, a) => SetStructure(p, a, "p");
			m_actions["world/collect"] = CollectStructure;
			m_actions["world/finish"] = FinishStructure;
			m_actions["player/skip_power"] = SkipPower;
			m_actions["player/cancel_power"] = CancelPower;
		}

		// The walls as WallManager serializes them, standing ("w") and destroyed ("dw"): a wall of a
		// type placed takes one of that type from the inventory ("i", keyed by the wall type's
		// root), one taken back returns there; false when the inventory does not hold them.
		object SaveWalls(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> world = Blob(player, "world");
			Dictionary<string, long> before = WallCounts(world.ContainsKey("w") ? world["w"] : null);
			Dictionary<string, long> after = WallCounts(args["w"]);
			Dictionary<string, object> inventory = Part(Blob(player, "player"), "i");
			Dictionary<string, long> held = new Dictionary<string, long>();
			foreach (string type in new HashSet<string>(new List<string>(before.Keys).Concat(after.Keys)))
			{
				long count = (inventory.ContainsKey(type) ? Convert.ToInt64(inventory[type]) : 0)
					+ (before.ContainsKey(type) ? before[type] : 0) - (after.ContainsKey(type) ? after[type] : 0);
				if (count < 0)
				{
					return false;
				}
				held[type] = count;
			}
			foreach (KeyValuePair<string, long> type in held)
			{
				inventory[type.Key] = type.Value;
			}
			return SaveWorld(player, "w", args["w"], "dw", args["dw"]);
		}

		// The walls of each type in WallManager's form: {"w": {type: {"x": "2_3,5", ...}}}, where
		// "N_X" stands for N cells of one x.
		static Dictionary<string, long> WallCounts(object walls)
		{
			Dictionary<string, long> counts = new Dictionary<string, long>();
			Dictionary<string, object> data = walls as Dictionary<string, object>;
			if (data == null || !(data.ContainsKey("w") && data["w"] is Dictionary<string, object>))
			{
				return counts;
			}
			foreach (KeyValuePair<string, object> type in (Dictionary<string, object>)data["w"])
			{
				long count = 0;
				foreach (string cells in ((Dictionary<string, object>)type.Value)["x"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries))
				{
					count += cells.Contains('_') ? Convert.ToInt64(cells.Split('_')[0]) : 1;
				}
				counts[type.Key] = count;
			}
			return counts;
		}

		// A structure sold leaves the home base and gives back settings.SellPercent of its Cost.
		object SellStructure(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> world = Blob(player, "world");
			Dictionary<string, object> structure = Structure(player, args["id"]);
			if (structure == null)
			{
				return false;
			}
			string id = ((List<object>)world["t"])[Convert.ToInt32(structure["t"])].ToString();
			float share = m_settings.ContainsKey("SellPercent") ? Convert.ToSingle(m_settings["SellPercent"]) : 0f;
			long[] resources = Resources(player);
			long[] cost = Numbers(Field(id, "Cost"));
			for (int i = 0; i < cost.Length; ++i)
			{
				resources[i] += (long)Math.Floor(cost[i] * share);
			}
			((List<object>)world["o"]).Remove(structure);
			SetResources(Blob(player, "player"), resources);
			return new Dictionary<string, object> { { "r", resources } };
		}

		// The resources collected from a structure ("r", none below zero) with its entry ("d") once
		// its production starts again.
		object CollectStructure(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			long[] amounts = Numbers(args["r"]);
			if (Array.Exists(amounts, a => a < 0) || !(bool)SetStructure(player, args, "s"))
			{
				return false;
			}
			long[] resources = Resources(player);
			for (int i = 0; i < amounts.Length; ++i)
			{
				resources[i] += amounts[i];
			}
			SetResources(Blob(player, "player"), resources);
			return new Dictionary<string, object> { { "r", resources } };
		}

		// A build or an upgrade finished at once for its cost ("c"), with the structure's entry ("d")
		// once it stands.
		object FinishStructure(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			long[] resources = Resources(player);
			if (Structure(player, ((Dictionary<string, object>)args["d"])["i"]) == null || !Spend(resources, Numbers(args["c"])))
			{
				return false;
			}
			SetStructure(player, args, "s");
			SetResources(Blob(player, "player"), resources);
			return new Dictionary<string, object> { { "r", resources } };
		}

		// Keeps the field of the entry sent ("d") in the structure of its game id; false when the
		// home base has none.
		static object SetStructure(Dictionary<string, object> player, Dictionary<string, object> args, string field)
		{
			Dictionary<string, object> entry = (Dictionary<string, object>)args["d"];
			Dictionary<string, object> structure = Structure(player, entry["i"]);
			if (structure == null || !entry.ContainsKey(field))
			{
				return false;
			}
			structure[field] = entry[field];
			return true;
		}

		// A support power bought: built its BuildTime after the last one queued that is not built
		// (or from now), in the queue's form: id "i", template "t", state "s" (0 queued), built at "m".
		void QueuePower(Dictionary<string, object> blob, string id)
		{
			List<object> powers = blob.ContainsKey("pw") && blob["pw"] is List<object> ? (List<object>)blob["pw"] : new List<object>();
			long now = Players.Now();
			long start = now;
			long next = 1;
			foreach (Dictionary<string, object> power in powers)
			{
				next = Math.Max(next, Convert.ToInt64(power["i"]) + 1);
				if (Convert.ToInt64(power["m"]) > now)
				{
					start = Math.Max(start, Convert.ToInt64(power["m"]));
				}
			}
			powers.Add(new Dictionary<string, object> { { "i", next }, { "t", id }, { "s", 0L }, { "m", start + Convert.ToInt64(Field(id, "BuildTime") ?? 0L) } });
			blob["pw"] = powers;
		}

		// The support power building ("id") finished at the client's time "t" for its cost ("c", the
		// influence its time left cost the client, as a finished build's); those behind it move up by
		// the time saved. False when it is built, not queued, or the cost is not covered.
		object SkipPower(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> blob = Blob(player, "player");
			List<object> powers = blob.ContainsKey("pw") && blob["pw"] is List<object> ? (List<object>)blob["pw"] : new List<object>();
			Dictionary<string, object> power = powers.Cast<Dictionary<string, object>>().FirstOrDefault(p => Convert.ToInt64(p["i"]) == Convert.ToInt64(args["id"]));
			long time = Convert.ToInt64(args["t"]);
			long[] resources = Resources(player);
			long saved = power == null ? 0 : Convert.ToInt64(power["m"]) - time;
			if (saved <= 0 || !Spend(resources, Numbers(args["c"])))
			{
				return false;
			}
			power["m"] = time;
			power["s"] = 2L;
			MoveUp(powers, powers.IndexOf(power) + 1, time, saved);
			SetResources(blob, resources);
			return new Dictionary<string, object> { { "r", resources } };
		}

		// The support power building or waiting ("id") leaves the queue at the client's time "t" for
		// settings.SellPercent of its Cost (PowersData.getRefund); those behind it move up by the time
		// it still had to build. False when it is built or not queued.
		object CancelPower(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> blob = Blob(player, "player");
			List<object> powers = blob.ContainsKey("pw") && blob["pw"] is List<object> ? (List<object>)blob["pw"] : new List<object>();
			Dictionary<string, object> power = powers.Cast<Dictionary<string, object>>().FirstOrDefault(p => Convert.ToInt64(p["i"]) == Convert.ToInt64(args["id"]));
			long time = Convert.ToInt64(args["t"]);
			if (power == null || Convert.ToInt64(power["m"]) <= time)
			{
				return false;
			}
			string id = power["t"].ToString();
			int index = powers.IndexOf(power);
			powers.RemoveAt(index);
			MoveUp(powers, index, time, Math.Min(Convert.ToInt64(Field(id, "BuildTime") ?? 0L), Convert.ToInt64(power["m"]) - time));
			float share = m_settings.ContainsKey("SellPercent") ? Convert.ToSingle(m_settings["SellPercent"]) : 0f;
			long[] resources = Resources(player);
			long[] cost = Numbers(Field(id, "Cost"));
			for (int i = 0; i < cost.Length; ++i)
			{
				resources[i] += (long)Math.Floor(cost[i] * share);
			}
			SetResources(blob, resources);
			return new Dictionary<string, object> { { "r", resources } };
		}

		// The powers from that place on that are not built by the time given are built that much sooner.
		static void MoveUp(List<object> powers, int index, long time, long saved)
		{
			foreach (Dictionary<string, object> power in powers.Skip(index))
			{
				if (Convert.ToInt64(power["m"]) > time)
				{
					power["m"] = Convert.ToInt64(power["m"]) - saved;
				}
			}
		}

		// The structure of that game id in the home base; null when there is none.
		static Dictionary<string, object> Structure(Dictionary<string, object> player, object id)
		{
			foreach (Dictionary<string, object> o in (List<object>)Blob(player, "world")["o"])
			{
				if (Convert.ToInt32(o["i"]) == Convert.ToInt32(id))
				{
					return o;
				}
			}
			return null;
		}

		// The state a structure of that template stands in once placed: its home state machine's
		// "placed" state (config "stateMachines").
		string PlacedState(string id)
		{
			Dictionary<string, object> machines = (Dictionary<string, object>)m_config["stateMachines"];
			return ((Dictionary<string, object>)machines[Field(id, "HomeStateMachine").ToString()])["placed"].ToString();
		}
	}
}
