// Stand-in for the game's server: the actions of the client's rpc classes, each computed from the
// request and the player's stored state, answered with what the caller reads from the reply. A
// player is the record of Players ("data" holds the blob: player, world, meta). An action the
// stand-in does not know, or a request it cannot take, is refused with an error code.
using System;
using System.Collections.Generic;

namespace GameServer
{
	public sealed partial class Actions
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

		// the loadout slot of each component type, as Player.getComponentTypeIndex gives it
		static readonly List<string> COMPONENT_TYPES = new List<string> { "Core", "Weapon", "Frame", "Ability", "Custom", "Main" };

		delegate object Action(Dictionary<string, object> player, Dictionary<string, object> args);

		readonly Players m_players;
		readonly Dictionary<string, object> m_config;
		readonly Dictionary<string, object> m_settings;
		readonly Dictionary<string, Action> m_actions;

		// config: the config document that the client loads (its "settings" give the prices).
		public Actions(Players players, Dictionary<string, object> config)
		{
			m_players = players;
			m_config = config;
			m_settings = (Dictionary<string, object>)config["settings"];
			m_actions = new Dictionary<string, Action>
			{
				{ "user/read", Read },
				{ "user/rename", Rename },
				{ "user/update_from_inbox", UpdateFromInbox },
				{ "meta/set", (p, a) => Save(p, "meta", a["data"]) },
				{ "world/walls", SaveWalls },
				{ "world/set_mech_markers", (p, a) => SaveWorld(p, "mm", a["mm"]) },
				{ "tutorial/bubble", Bubble },
				{ "boosts/remove", RemoveBoosts },
				{ "inventory/buy", Buy },
				{ "inventory/salvage", Salvage },
				{ "player/buy_resources", BuyResources },
				{ "world/upgrade", Upgrade },
				{ "objectives/in_progress", (p, a) => SetObjective(p, a, (bool)a["set"] ? "new" : null) },
				{ "objectives/done", (p, a) => SetObjective(p, a, "done") },
				{ "objectives/complete", CompleteObjective },
				{ "transaction/create", CreateTransaction },
				{ "transaction/destroy", DestroyTransaction },
				{ "transaction/inbox", Inbox },
				{ "mechs/buy", BuyMech },
				{ "mechs/sell", SellMech },
				{ "mechs/equip", (p, a) => Equip(p, a, true) },
				{ "mechs/unequip", (p, a) => Equip(p, a, false) },
				{ "mechs/set_order", SetOrder },
				{ "player/switch_map", SwitchMap },
				{ "player/upgrade_rank", UpgradeRank },
				{ "player/buy_attack", BuyAttack },
				{ "user/link", Link },
				{ "user/lookup", Lookup },
				{ "user/report", Report },
				{ "meta/operation_collect", OperationCollect },
				{ "meta/unlock_zone", (p, a) => Zone(p, a, true) },
				{ "meta/lock_zone", (p, a) => Zone(p, a, false) },
				{ "leaderboard/top", Top },
				{ "stats/combat_log", CombatLog },
				{ "shop/items", ShopItems },
				{ "promo/list", (p, a) => Promotions() },
			};
			// the sector moves to the state sent, which the client stores in its meta data too
			foreach (string action in new[] { "win", "arena_win", "arena_loss", "arena_unlock", "arena_cooldown_complete",
				"enemy_to_unscanned", "loss", "operation_complete", "revenge_attack", "revenge_attack_complete",
				"rewards_available", "threat", "invaded", "unlock", "scan", "claim", "unlock_challenge", "set_state", "start_operation" })
			{
				m_actions["meta/" + action] = (p, a) => SetSector(p, a);
			}
			// the rest, one file a service
			AddMeta();
			AddAlliance();
			AddMechs();
			AddServices();
			AddCombat();
			AddWorld();
		}

		// The promotions that run, the config's "promotions" (the session hands them over too).
		public List<object> Promotions()
		{
			return m_config.ContainsKey("promotions") ? (List<object>)m_config["promotions"] : new List<object>();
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

		// The store's products: each item of the config with a ProductId, as {"pid": ProductId}.
		object ShopItems(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			List<object> items = new List<object>();
			foreach (string group in new[] { "objects", "components", "boosts", "playerMechs" })
			{
				foreach (string id in ((Dictionary<string, object>)m_config[group]).Keys)
				{
					if (Field(id, "ProductId") != null)
					{
						items.Add(new Dictionary<string, object> { { "pid", Field(id, "ProductId") } });
					}
				}
			}
			return items;
		}

		// The saved blob of the user asked for, as UserSerialization.load reads it.
		object Read(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			int id = Convert.ToInt32(args["id"]);
			Dictionary<string, object> user = id == Convert.ToInt32(player["id"]) ? player : m_players.Load(id) ?? m_players.Outpost(id);
			if (user == null)
			{
				throw new Refused(Rpc.ERROR_UNKNOWN_USER);
			}
			Dictionary<string, object> read = new Dictionary<string, object> { { "id", user["id"] }, { "name", user["name"] }, { "data", Json.Parse(Json.Write(user["data"])) } };
			// A pending item ("pi", a free item) is handed over once: the player reads it and holds it.
			Dictionary<string, object> blob = Blob(user, "player");
			if (user == player && blob.ContainsKey("pi") && blob["pi"] != null)
			{
				Dictionary<string, object> inventory = Part(blob, "i");
				string item = blob["pi"].ToString();
				inventory[item] = (inventory.ContainsKey(item) ? Convert.ToInt64(inventory[item]) : 0) + 1;
				blob.Remove("pi");
			}
			return read;
		}

		// A new name costs settings.RenameCost influence (100 when the config gives none); the
		// answer is the name kept, trimmed, with the resources left.
		object Rename(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			string name = args["name"].ToString().Trim();
			int cost = m_settings.ContainsKey("RenameCost") ? Convert.ToInt32(m_settings["RenameCost"]) : 100;
			long[] resources = Resources(player);
			long[] price = new long[resources.Length];
			price[RESOURCE_INFLUENCE] = cost;
			if (name.Length == 0 || !Spend(resources, price))
			{
				throw new Refused(ERROR_FAILURE);
			}
			SetResources(Blob(player, "player"), resources);
			player["name"] = name;
			return new Dictionary<string, object> { { "name", name }, { "r", resources } };
		}

		// The state the client reached after applying its inbox: resources, tier points, tutorial
		// and rating, the transactions dealt with, their rewards and losses ("in", "rw", "kid") and
		// the rating prompt's answer ("rg"), kept as they are sent.
		object UpdateFromInbox(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> blob = Blob(player, "player");
			foreach (string key in new[] { "r", "t", "rt", "in", "rw", "kid", "rg" })
			{
				if (args.ContainsKey(key))
				{
					blob[key] = args[key];
				}
			}
			SetPoints(blob, Convert.ToInt64(args["p"]));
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
			Dictionary<string, object> boosts = Part(Blob(player, "player"), "b");
			foreach (object id in (List<object>)args["ids"])
			{
				boosts.Remove(id.ToString());
			}
			return true;
		}

		// An item of the config bought: a component with RequiredXP costs tier points, a store
		// product (ProductId) needs the store's receipt and gives its Amounts, any other costs its
		// Cost in resources (and gives its Amounts, when it has them). A boost runs for its Duration (on from the end of
		// the same boost, while that runs; a repair drone under a repair id of its own); a wall goes to the inventory by its BundleSize; a structure
		// placed from the build menu goes into the home base. The
		// answer holds the resources and tier points left; false when the player cannot pay.
		object Buy(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			string id = args["id"].ToString();
			Dictionary<string, object> blob = Blob(player, "player");
			long[] resources = Resources(player);
			long points = Points(blob);
			if (Template(id) == null)
			{
				return false;
			}
			long requiredXP = Convert.ToInt64(Field(id, "RequiredXP") ?? 0L);
			if (requiredXP != 0)
			{
				if (points < requiredXP)
				{
					return false;
				}
				points -= requiredXP;
			}
			// A support power bought on the support screen costs the PowerCost its card shows.
			else if (Field(id, "ProductId") != null ? !args.ContainsKey("receipt") : !Spend(resources, Numbers(Field(id, "supportPowers".Equals(args.ContainsKey("l") ? args["l"] : null) ? "PowerCost" : "Cost"))))
			{
				return false;
			}
			if (args.ContainsKey("receipt"))
			{
				player["payer"] = true;
			}
			long[] amounts = Numbers(Field(id, "Amounts"));
			for (int i = 0; i < amounts.Length; ++i)
			{
				resources[i] += amounts[i];
			}
			if (((Dictionary<string, object>)m_config["boosts"]).ContainsKey(id))
			{
				Dictionary<string, object> boosts = Part(blob, "b");
				long now = Players.Now();
				long end = boosts.ContainsKey(id) ? Math.Max(now, Convert.ToInt64(boosts[id])) : now;
				// A repair drone is kept as BoostData keys it, "id:n", n the next repair id from 1.
				string key = id;
				if (Convert.ToDouble(Field(id, "RepairBonus") ?? 0L) != 0)
				{
					long repairId = 1;
					foreach (string held in boosts.Keys)
					{
						repairId = held.Contains(':') ? Math.Max(repairId, long.Parse(held.Split(':')[1]) + 1) : repairId;
					}
					key = id + ":" + repairId;
				}
				boosts[key] = end + Convert.ToInt64(Field(id, "Duration"));
			}
			// A support power joins the end of the build queue ("pw", as PowersData keeps it).
			if (((Dictionary<string, object>)m_config["powers"]).ContainsKey(id))
			{
				QueuePower(blob, id);
			}
			// Walls are kept by the bundle, and a hangar slot (the settings' "hangars") or a part by the item.
			if ((Field(id, "Tab") as string) == "Wall" || ((List<object>)((Dictionary<string, object>)m_config["settings"])["hangars"]).Contains(id) || ((Dictionary<string, object>)m_config["components"]).ContainsKey(id))
			{
				Dictionary<string, object> inventory = Part(blob, "i");
				long bundle = Convert.ToInt64(Field(id, "BundleSize") ?? 0L);
				inventory[id] = (inventory.ContainsKey(id) ? Convert.ToInt64(inventory[id]) : 0) + (bundle != 0 ? bundle : 1);
			}
			// A power-cell pack gives its BundleSize of the cells it holds.
			if (((Dictionary<string, object>)m_config["powerCells"]).ContainsKey(id))
			{
				Dictionary<string, object> inventory = Part(blob, "i");
				string cell = ((Dictionary<string, object>)Field(id, "PowerCells"))["Item"].ToString();
				inventory[cell] = (inventory.ContainsKey(cell) ? Convert.ToInt64(inventory[cell]) : 0) + Convert.ToInt64(Field(id, "BundleSize"));
			}
			// A structure bought from the build menu is put in the home base where the client placed
			// it: "d" is its entry of the world as WorldSerializer saves it (game id, position, state),
			// its template named by its index in the world's names ("t").
			if (args.ContainsKey("d") && ((Dictionary<string, object>)m_config["objects"]).ContainsKey(id))
			{
				Dictionary<string, object> world = Blob(player, "world");
				Dictionary<string, object> structure = (Dictionary<string, object>)args["d"];
				List<object> names = (List<object>)world["t"];
				if (!names.Contains(id))
				{
					names.Add(id);
				}
				structure["t"] = (long)names.IndexOf(id);
				((List<object>)world["o"]).Add(structure);
				world["i"] = Math.Max(Convert.ToInt64(world["i"]), Convert.ToInt64(structure["i"]));
			}
			SetResources(blob, resources);
			SetPoints(blob, points);
			return new Dictionary<string, object> { { "r", resources }, { "p", points } };
		}

		// One item of the inventory salvaged for the amounts given.
		object Salvage(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			string id = args["id"].ToString();
			Dictionary<string, object> blob = Blob(player, "player");
			Dictionary<string, object> inventory = Part(blob, "i");
			long count = inventory.ContainsKey(id) ? Convert.ToInt64(inventory[id]) : 0;
			if (count <= 0)
			{
				return false;
			}
			if (count == 1)
			{
				inventory.Remove(id);
			}
			else
			{
				inventory[id] = count - 1;
			}
			long[] resources = Resources(player);
			long[] amounts = Numbers(args["r"]);
			for (int i = 0; i < amounts.Length; ++i)
			{
				resources[i] += amounts[i];
			}
			SetResources(blob, resources);
			return new Dictionary<string, object> { { "r", resources }, { "p", Points(blob) } };
		}

		// Resources bought with influence, priced as Settings.getPremiumAmountForResources.
		object BuyResources(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			long[] wanted = Numbers(args["r"]);
			long[] resources = Resources(player);
			long[] price = new long[resources.Length];
			price[RESOURCE_INFLUENCE] = PremiumFor(wanted);
			if (!Spend(resources, price))
			{
				return false;
			}
			for (int i = 0; i < wanted.Length; ++i)
			{
				resources[i] += wanted[i];
			}
			SetResources(Blob(player, "player"), resources);
			return new Dictionary<string, object> { { "r", resources } };
		}

		// The structure of that game id in the home base becomes the next of its upgrade chain
		// (config "upgrades"), for its Cost, or at once for influence: the time skip of its
		// BuildTime and the premium value of its Cost (as UpgradeInfoController prices it).
		object Upgrade(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			List<object> names = (List<object>)Blob(player, "world")["t"];
			Dictionary<string, object> structure = Structure(player, args["id"]);
			if (structure == null)
			{
				return false;
			}
			string next = NextOf(names[Convert.ToInt32(structure["t"])].ToString());
			if (next == null)
			{
				return false;
			}
			long[] resources = Resources(player);
			if (!Spend(resources, UpgradePrice(next, (bool)args["instant"], resources.Length)))
			{
				return false;
			}
			if (!names.Contains(next))
			{
				names.Add(next);
			}
			structure["t"] = (long)names.IndexOf(next);
			// The upgrade runs from the time sent, as the client's upgrade state; an instant one
			// stands in its machine's placed state.
			structure["s"] = ((bool)args["instant"] ? PlacedState(next) : "upgrade") + "," + args["time"];
			SetResources(Blob(player, "player"), resources);
			return new Dictionary<string, object> { { "r", resources } };
		}

		// The state of an objective ("ob": id -> "new", "done", "collect"); null drops it.
		static object SetObjective(Dictionary<string, object> player, Dictionary<string, object> args, string state)
		{
			Dictionary<string, object> objectives = Part(Blob(player, "player"), "ob");
			if (state == null)
			{
				objectives.Remove(args["id"].ToString());
			}
			else
			{
				objectives[args["id"].ToString()] = state;
			}
			return true;
		}

		// A done objective gives its Reward; its state becomes "collect".
		object CompleteObjective(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			string id = args["id"].ToString();
			Dictionary<string, object> objectives = Part(Blob(player, "player"), "ob");
			Dictionary<string, object> objective = null;
			foreach (Dictionary<string, object> o in (List<object>)m_config["objectives"])
			{
				if (o["Id"].ToString() == id)
				{
					objective = o;
				}
			}
			if (objective == null || !objectives.ContainsKey(id) || objectives[id].ToString() != "done")
			{
				return false;
			}
			long[] resources = Resources(player);
			long[] reward = Numbers(objective["Reward"]);
			for (int i = 0; i < reward.Length; ++i)
			{
				resources[i] += reward[i];
			}
			objectives[id] = "collect";
			SetResources(Blob(player, "player"), resources);
			return new Dictionary<string, object> { { "r", resources } };
		}

		// The inbox of a player is kept beside its blob ("inbox"), each transaction numbered in
		// the order they come: {id, type, data, sender, name, stamp}.
		object CreateTransaction(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			int uid = Convert.ToInt32(args["uid"]);
			Dictionary<string, object> target = uid == Convert.ToInt32(player["id"]) ? player : m_players.Load(uid);
			if (target == null)
			{
				throw new Refused(Rpc.ERROR_UNKNOWN_USER);
			}
			AddToInbox(target, player, args["type"], args["data"]);
			if (target != player)
			{
				m_players.Save(target);
			}
			return true;
		}

		// A transaction from the sender left in the target's inbox, numbered after the highest id ever
		// given to the target ("inboxid" beside its inbox), so an id the player deleted is not given again.
		static Dictionary<string, object> AddToInbox(Dictionary<string, object> target, Dictionary<string, object> sender, object type, object data)
		{
			List<object> inbox = target.ContainsKey("inbox") ? (List<object>)target["inbox"] : new List<object>();
			long id = Math.Max(target.ContainsKey("inboxid") ? Convert.ToInt64(target["inboxid"]) : 0,
				inbox.Count == 0 ? 0 : Convert.ToInt64(((Dictionary<string, object>)inbox[inbox.Count - 1])["id"])) + 1;
			target["inboxid"] = id;
			Dictionary<string, object> transaction = new Dictionary<string, object>
			{
				{ "id", id }, { "type", type }, { "data", data },
				{ "sender", sender["id"] }, { "name", sender["name"] }, { "stamp", Players.Now() },
				{ "from_user_id", sender["id"] }, { "from_user_name", sender["name"] },
			};
			inbox.Add(transaction);
			target["inbox"] = inbox;
			return transaction;
		}

		static object DestroyTransaction(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			if (player.ContainsKey("inbox"))
			{
				((List<object>)player["inbox"]).RemoveAll(t => ((Dictionary<string, object>)t)["id"].ToString() == args["id"].ToString());
			}
			return true;
		}

		// The transactions after the id "since", of the type and sender asked for, when asked.
		static object Inbox(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			List<object> found = new List<object>();
			foreach (Dictionary<string, object> t in player.ContainsKey("inbox") ? (List<object>)player["inbox"] : new List<object>())
			{
				if ((!args.ContainsKey("since") || Convert.ToInt64(t["id"]) > Convert.ToInt64(args["since"]))
					&& (!args.ContainsKey("type") || t["type"].ToString() == args["type"].ToString())
					&& (!args.ContainsKey("sender") || t["sender"].ToString() == args["sender"].ToString()))
				{
					found.Add(t);
				}
			}
			return found;
		}

		// The player's mechs ("md" of the player blob, as MechData keeps them): "m" mech id -> {t, d,
		// l: component type index -> component id}, "o" and "ro" the orders; "id" is the last mech
		// id handed out. A mech bought gets the next id and its template's Loadout, for its Cost
		// (a mech of a bundle is paid with the bundle).
		object BuyMech(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			string template = args["id"].ToString();
			if (Field(template, "Cost") == null)
			{
				return false;
			}
			long[] resources = Resources(player);
			if (!(bool)args["b"] && !Spend(resources, Numbers(Field(template, "Cost"))))
			{
				return false;
			}
			Dictionary<string, object> blob = Blob(player, "player");
			long id = (blob.ContainsKey("id") ? Convert.ToInt64(blob["id"]) : 0) + 1;
			Dictionary<string, object> loadout = new Dictionary<string, object>();
			foreach (object component in (Field(template, "Loadout") as List<object>) ?? new List<object>())
			{
				string type = Field(component.ToString(), "Type") as string;
				if (type != null)
				{
					loadout[COMPONENT_TYPES.IndexOf(type).ToString()] = component;
				}
			}
			Part(Part(blob, "md"), "m")[id.ToString()] = new Dictionary<string, object> { { "t", template }, { "d", 0.0 }, { "l", loadout } };
			blob["id"] = id;
			SetResources(blob, resources);
			return new Dictionary<string, object> { { "r", resources } };
		}

		// A mech sold leaves the mechs and the orders; it gives nothing back.
		object SellMech(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			string id = args["id"].ToString();
			Dictionary<string, object> mechs = Part(Blob(player, "player"), "md");
			if (!Part(mechs, "m").Remove(id))
			{
				return false;
			}
			foreach (string order in new[] { "o", "ro" })
			{
				if (mechs.ContainsKey(order))
				{
					((List<object>)mechs[order]).RemoveAll(m => m.ToString() == id);
				}
			}
			return new Dictionary<string, object> { { "r", Resources(player) } };
		}

		// Puts the component in its type's slot of the mech's loadout, or takes it out.
		object Equip(Dictionary<string, object> player, Dictionary<string, object> args, bool equip)
		{
			Dictionary<string, object> mechs = Part(Part(Blob(player, "player"), "md"), "m");
			string item = args["item_id"].ToString();
			string type = Field(item, "Type") as string;
			if (!mechs.ContainsKey(args["mech_id"].ToString()) || type == null)
			{
				return false;
			}
			Dictionary<string, object> loadout = Part((Dictionary<string, object>)mechs[args["mech_id"].ToString()], "l");
			string slot = COMPONENT_TYPES.IndexOf(type).ToString();
			if (equip)
			{
				loadout[slot] = item;
			}
			else if (loadout.ContainsKey(slot) && loadout[slot].ToString() == item)
			{
				loadout.Remove(slot);
			}
			return true;
		}

		object SetOrder(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> mechs = Part(Blob(player, "player"), "md");
			mechs["o"] = args["order"];
			mechs["ro"] = args["rorder"];
			return true;
		}

		// The base moves to the map of that index for settings.RemapCost influence (200 when the
		// config gives none).
		object SwitchMap(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			long[] resources = Resources(player);
			long[] price = new long[resources.Length];
			price[RESOURCE_INFLUENCE] = m_settings.ContainsKey("RemapCost") ? Convert.ToInt64(m_settings["RemapCost"]) : 200;
			if (!Spend(resources, price))
			{
				return false;
			}
			Dictionary<string, object> blob = Blob(player, "player");
			blob["mi"] = args["mi"];
			SetResources(blob, resources);
			return new Dictionary<string, object> { { "r", resources } };
		}

		// The command rank ("cr", 1 at first) goes up by one to the rank sent, for that rank's cost
		// (config tree.CommandRank.Costs, the first for rank 1).
		object UpgradeRank(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> blob = Blob(player, "player");
			int rank = Convert.ToInt32(args["cr"]);
			List<object> costs = (List<object>)((Dictionary<string, object>)((Dictionary<string, object>)m_config["tree"])["CommandRank"])["Costs"];
			long[] resources = Resources(player);
			if (rank != Math.Max(1, blob.ContainsKey("cr") ? Convert.ToInt32(blob["cr"]) : 1) + 1 || rank > costs.Count || !Spend(resources, Numbers(costs[rank - 1])))
			{
				return false;
			}
			blob["cr"] = rank;
			SetResources(blob, resources);
			return new Dictionary<string, object> { { "r", resources } };
		}

		// An attack bought at the command rank sent, for metaMap.AttackCost of that rank (the last
		// one above the list).
		object BuyAttack(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			List<object> costs = (List<object>)((Dictionary<string, object>)m_config["metaMap"])["AttackCost"];
			int index = Math.Clamp(Convert.ToInt32(args["cr"]) - 1, 0, costs.Count - 1);
			long[] resources = Resources(player);
			if (!Spend(resources, Numbers(costs[index])))
			{
				return false;
			}
			SetResources(Blob(player, "player"), resources);
			return new Dictionary<string, object> { { "r", resources } };
		}

		// Links the platform id sent (Game Center "gc_id", kept as "gcid", which the session answer
		// names; Play Games "gpgs_id") to the player. A player linked to another id answers
		// {gc_id}/{gpgs_id}; an id that another player holds answers that player's {name}, and the
		// player's next sessions name that player (gpgs_prompt_*); otherwise true.
		object Link(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			string kind = args.ContainsKey("gc_id") ? "gc_id" : "gpgs_id";
			if (!args.ContainsKey(kind))
			{
				return false;
			}
			string key = kind == "gc_id" ? "gcid" : kind;
			string id = args[kind].ToString();
			if (player.ContainsKey(key) && player[key].ToString() != id)
			{
				return new Dictionary<string, object> { { kind, player[key] } };
			}
			foreach (Dictionary<string, object> other in m_players.All())
			{
				if (other.ContainsKey(key) && other[key].ToString() == id && other["id"].ToString() != player["id"].ToString())
				{
					if (kind == "gpgs_id")
					{
						player["gpgs_prompt"] = new Dictionary<string, object> { { "id", other["id"] }, { "name", other["name"] } };
					}
					return new Dictionary<string, object> { { "name", other["name"] } };
				}
			}
			player[key] = id;
			return true;
		}

		// For each kind of platform id sent ("gc_id", "gpgs_id"), the players that hold them:
		// platform id -> {game_uid, name}.
		object Lookup(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> found = new Dictionary<string, object>();
			List<Dictionary<string, object>> all = m_players.All();
			foreach (string kind in new[] { "gc_id", "gpgs_id" })
			{
				if (!args.ContainsKey(kind))
				{
					continue;
				}
				string key = kind == "gc_id" ? "gcid" : kind;
				Dictionary<string, object> users = new Dictionary<string, object>();
				foreach (object id in (List<object>)args[kind])
				{
					foreach (Dictionary<string, object> other in all)
					{
						if (other.ContainsKey(key) && other[key].ToString() == id.ToString())
						{
							users[id.ToString()] = new Dictionary<string, object> { { "game_uid", other["id"] }, { "name", other["name"] } };
						}
					}
				}
				found[kind] = users;
			}
			return found;
		}

		// A report on another player is kept with that player ("reports").
		object Report(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> target = m_players.Load(Convert.ToInt32(args["uid"]));
			if (target == null)
			{
				throw new Refused(Rpc.ERROR_UNKNOWN_USER);
			}
			List<object> reports = target.ContainsKey("reports") ? (List<object>)target["reports"] : new List<object>();
			reports.Add(new Dictionary<string, object> { { "by", player["id"] }, { "reason", args["reason"] }, { "message", args.ContainsKey("message") ? args["message"] : null }, { "stamp", Players.Now() } });
			target["reports"] = reports;
			m_players.Save(target);
			return true;
		}

		// The sector's state in the meta blob ("s": sector id -> state, as MetaData keeps it).
		static object SetSector(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Part(Blob(player, "meta"), "s")[args["id"].ToString()] = args["state"];
			return true;
		}

		// An operation's rewards ("r", when sent) collected as the sector moves on.
		static object OperationCollect(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			SetSector(player, args);
			long[] resources = Resources(player);
			long[] rewards = Numbers(args.ContainsKey("r") ? args["r"] : null);
			for (int i = 0; i < rewards.Length; ++i)
			{
				resources[i] += rewards[i];
			}
			SetResources(Blob(player, "player"), resources);
			return new Dictionary<string, object> { { "r", resources } };
		}

		// A zone unlocked or locked again ("z" of the meta blob).
		static object Zone(Dictionary<string, object> player, Dictionary<string, object> args, bool unlock)
		{
			Dictionary<string, object> meta = Blob(player, "meta");
			List<object> zones = meta.ContainsKey("z") ? (List<object>)meta["z"] : new List<object>();
			zones.RemoveAll(z => z.ToString() == args["id"].ToString());
			if (unlock)
			{
				zones.Add(args["id"]);
			}
			meta["z"] = zones;
			return true;
		}

		// The players of the best rating ("rt" of the player blob; settings.RatingStartingAmount
		// for one who has none yet), best first, as many as asked: {id, name, rating, a_id (none
		// without an alliance)}.
		object Top(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			long starting = m_settings.ContainsKey("RatingStartingAmount") ? Convert.ToInt64(m_settings["RatingStartingAmount"]) : 0;
			List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
			foreach (Dictionary<string, object> other in m_players.All())
			{
				Dictionary<string, object> blob = Blob(other, "player");
				rows.Add(new Dictionary<string, object> { { "id", other["id"] }, { "name", other["name"] }, { "rating", blob.ContainsKey("rt") ? Convert.ToInt64(blob["rt"]) : starting } });
				if (blob.ContainsKey("ally"))
				{
					rows[rows.Count - 1]["a_id"] = blob["ally"];
				}
			}
			rows.Sort((a, b) => Convert.ToInt64(b["rating"]).CompareTo(Convert.ToInt64(a["rating"])));
			return rows.GetRange(0, Math.Min(rows.Count, Convert.ToInt32(args["count"])));
		}

		// A battle's log kept with the player ("combat_logs").
		static object CombatLog(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			List<object> logs = player.ContainsKey("combat_logs") ? (List<object>)player["combat_logs"] : new List<object>();
			logs.Add(args);
			player["combat_logs"] = logs;
			return true;
		}

		// The config entry of an item: objects, components, boosts, mechs or support powers.
		Dictionary<string, object> Template(string id)
		{
			foreach (string group in new[] { "objects", "components", "boosts", "playerMechs", "powers", "powerCells" })
			{
				Dictionary<string, object> templates = (Dictionary<string, object>)m_config[group];
				if (templates.ContainsKey(id))
				{
					return (Dictionary<string, object>)templates[id];
				}
			}
			return null;
		}

		// A field of an item, taken from its Base when the item does not give it; null when none does.
		object Field(string id, string name)
		{
			Dictionary<string, object> template = Template(id);
			if (template == null)
			{
				return null;
			}
			if (template.ContainsKey(name))
			{
				return template[name];
			}
			return template.ContainsKey("Base") ? Field(template["Base"].ToString(), name) : null;
		}

		// The premium value of resources, as Settings.getPremiumValueForResource prices each.
		long PremiumFor(long[] resources)
		{
			float[] firstUnits = Floats(m_settings["ResourceConversionFirstUnits"]);
			float[] max = Floats(m_settings["ResourceConversionMax"]);
			float[] willCost = Floats(m_settings["ResourceConversionWillCost"]);
			float premiums = 0;
			for (int i = 0; i < resources.Length; ++i)
			{
				if (resources[i] > 0)
				{
					premiums += Curve(firstUnits[i], max[i], willCost[i], resources[i]);
				}
			}
			return (long)Math.Round(premiums);
		}

		// Settings.bribeCost: the premium price of a wait of that many seconds.
		static long Bribe(int seconds, float[] costs)
		{
			return seconds > 0 ? (long)Math.Round(Curve(costs[0], costs[1], costs[2], seconds)) : 0;
		}

		// The price curve of Settings: B2 at one unit, D2 at C2 units, each price rounded up.
		static float Curve(float b2, float c2, float d2, float h2)
		{
			return MathF.Ceiling(b2 * MathF.Pow(h2, -MathF.Log(b2 / (d2 / c2)) / MathF.Log(c2)) * h2);
		}

		// Takes the cost from the resources; false (and nothing taken) when they do not cover it.
		static bool Spend(long[] resources, long[] cost)
		{
			for (int i = 0; i < cost.Length; ++i)
			{
				if (resources[i] < cost[i])
				{
					return false;
				}
			}
			for (int i = 0; i < cost.Length; ++i)
			{
				resources[i] -= cost[i];
			}
			return true;
		}

		// The tier points: "p" of the tier ("tr"), where the client's TierData reads them.
		static long Points(Dictionary<string, object> blob)
		{
			Dictionary<string, object> tier = Part(blob, "tr");
			return tier.ContainsKey("p") ? Convert.ToInt64(tier["p"]) : 0;
		}

		// Keeps the tier points. The player's own "p" (Player.Points, 0 for the client from the first
		// start on) is what tells Player.init a player who has played from a new one: it is kept too.
		static void SetPoints(Dictionary<string, object> blob, long points)
		{
			Part(blob, "tr")["p"] = points;
			MarkExisting(blob);
		}

		// The player's resources as the server keeps them; the client reads them back from here.
		static void SetResources(Dictionary<string, object> blob, long[] resources)
		{
			blob["r"] = new List<long>(resources);
			MarkExisting(blob);
		}

		// The client takes a player blob without the points key "p" for a brand-new player, whose
		// resources are the config's starting ones: once the server keeps the player's state, the
		// key is there.
		static void MarkExisting(Dictionary<string, object> blob)
		{
			if (!blob.ContainsKey("p"))
			{
				blob["p"] = 0L;
			}
		}

		static long[] Resources(Dictionary<string, object> player)
		{
			return Numbers(Blob(player, "player")["r"]);
		}

		static long[] Numbers(object list)
		{
			List<object> items = list as List<object> ?? new List<object>();
			return items.ConvertAll(n => Convert.ToInt64(n)).ToArray();
		}

		static float[] Floats(object list)
		{
			return ((List<object>)list).ConvertAll(n => Convert.ToSingle(n)).ToArray();
		}

		// An entry of the player blob that holds a dictionary, made empty when it is not there.
		static Dictionary<string, object> Part(Dictionary<string, object> blob, string key)
		{
			if (!(blob.ContainsKey(key) && blob[key] is Dictionary<string, object>))
			{
				blob[key] = new Dictionary<string, object>();
			}
			return (Dictionary<string, object>)blob[key];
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
