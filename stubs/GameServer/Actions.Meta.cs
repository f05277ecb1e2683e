// Stand-in for the game's server: the rest of the "meta" service (rpc/Meta.cs). The meta blob is
// MetaData's save: "s" sector id -> state ("key,field,..."), "l" sector id -> operation level,
// "z" zones, "p" enemy players on the map {n}, "bm" / "pu" black market stock and purchases, "sc"
// scouts. A state that the client completes with what the server found (an enemy, a duration)
// is stored as the client stores it: "key,ts,field,enemy".
using System;
using System.Collections.Generic;

namespace GameServer
{
	public sealed partial class Actions
	{
		const string STATE_ENEMY = "e";
		const string STATE_OPERATION_UPGRADE = "ou";

		void AddMeta()
		{
			// the sector moves to the state sent; the pending_* calls forward the caller's {id, state, ...}
			foreach (string action in new[] { "black_market_close", "black_market_return_complete",
				"black_market_cooldown_complete", "unlock_black_market", "pending_arena", "pending_black_market_cooldown_complete",
				"pending_win", "pending_unlock", "pending_claim", "pending_arena_unlock", "pending_enemy_to_unscanned", "pending_loss",
				"pending_operation", "pending_revenge_attack", "pending_revenge_attack_complete", "pending_threat", "pending_invasion",
				"pending_black_market_search_complete", "pending_operation_upgrade", "pending_black_market_close" })
			{
				m_actions["meta/" + action] = (p, a) => SetSector(p, a);
			}
			m_actions["meta/cooldown"] = SectorCooldown;
			m_actions["meta/threat_loss"] = ThreatLoss;
			m_actions["meta/scan_complete"] = ScanComplete;
			m_actions["meta/find_arena_enemy"] = FindArenaEnemy;
			m_actions["meta/find_enemy"] = (p, a) => new Dictionary<string, object> { { "eid", Opponent(p, Convert.ToInt32(a["eid"])) } };
			m_actions["meta/start_black_market_search"] = StartBlackMarketSearch;
			m_actions["meta/black_market_search_complete"] = BlackMarketSearchComplete;
			m_actions["meta/start_operation_upgrade"] = StartOperationUpgrade;
			m_actions["meta/operation_upgrade"] = OperationUpgrade;
			m_actions["meta/pending_unlock_black_market"] = UnlockBlackMarket;
			m_actions["meta/purchase"] = (p, a) => AddTo(Part(Blob(p, "meta"), "pu"), a["id"].ToString(), a["item"]);
			m_actions["meta/reset"] = ResetMeta;
			m_actions["meta/clear_scouts"] = (p, a) => SaveIn(Blob(p, "meta"), "sc", 0L);
			m_actions["meta/update_players"] = UpdatePlayers;
		}

		// The sector's cooldown ends; cut short ("b") it costs metaMap.AttackCost at the player's
		// command rank, as the sector's menu prices it.
		object SectorCooldown(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			long[] resources = Resources(player);
			if ((bool)args["b"] && !Spend(resources, Numbers(AttackCost(player))))
			{
				return false;
			}
			SetSector(player, args);
			return Keep(player, resources);
		}

		// A lost defence: the sector goes to the enemy that threatened it (the last field of the
		// stored threat).
		static object ThreatLoss(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> sectors = Part(Blob(player, "meta"), "s");
			string id = args["id"].ToString();
			string[] fields = sectors.ContainsKey(id) ? sectors[id].ToString().Split(',') : new string[0];
			sectors[id] = STATE_ENEMY + "," + Players.Now() + ",0," + (fields.Length > 3 ? fields[3] : "-1");
			return true;
		}

		// The scan's enemy: the one scanned for, or another player when a new one is asked for
		// ("fn") or none was known; {eid: -1} when there is none, and the sector stays as it was.
		object ScanComplete(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			int enemy = Convert.ToInt32(args["eid"]);
			if ((bool)args["fn"] || enemy < 0 || m_players.Load(enemy) == null)
			{
				enemy = Opponent(player, enemy);
			}
			return enemy < 0 ? new Dictionary<string, object> { { "eid", -1 } } : Found(player, args, enemy);
		}

		// The sector holds the enemy found, who is named on the player's map.
		object Found(Dictionary<string, object> player, Dictionary<string, object> args, int enemy)
		{
			Dictionary<string, object> meta = Blob(player, "meta");
			Part(meta, "s")[args["id"].ToString()] = args["state"] + "," + args["ts"] + ",0," + enemy;
			if (enemy >= 0)
			{
				Part(meta, "p")[enemy.ToString()] = new Dictionary<string, object> { { "n", m_players.Load(enemy)["name"] } };
			}
			return new Dictionary<string, object> { { "eid", enemy } };
		}

		// The arena's next opponent: another than the one it held (whose time ran out), when there is one.
		object FindArenaEnemy(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> sectors = Part(Blob(player, "meta"), "s");
			string id = args["id"].ToString();
			string[] fields = sectors.ContainsKey(id) ? sectors[id].ToString().Split(',') : new string[0];
			int enemy = Opponent(player, fields.Length > 3 ? Convert.ToInt32(fields[3]) : -1);
			return Found(player, args, enemy >= 0 ? enemy : Opponent(player, -1));
		}

		// Another player for the player to fight: the one of the nearest rating, leaving out the
		// one given; -1 when there is none.
		int Opponent(Dictionary<string, object> player, int leaveOut)
		{
			int found = -1;
			long best = long.MaxValue;
			long rating = Rating(player);
			foreach (Dictionary<string, object> other in m_players.All())
			{
				int id = Convert.ToInt32(other["id"]);
				if (id != Convert.ToInt32(player["id"]) && id != leaveOut && Math.Abs(Rating(other) - rating) < best)
				{
					best = Math.Abs(Rating(other) - rating);
					found = id;
				}
			}
			return found;
		}

		// The smuggler's search lasts the sector's ScanTime: {d}.
		object StartBlackMarketSearch(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> sector = Sector(args["id"].ToString());
			long duration = sector.ContainsKey("ScanTime") ? Convert.ToInt64(sector["ScanTime"]) : 0;
			Part(Blob(player, "meta"), "s")[args["id"].ToString()] = args["state"] + "," + args["ts"] + "," + duration + ",-1";
			return new Dictionary<string, object> { { "d", duration } };
		}

		// The smuggler's search found a place to sell: the first sector out of the player's hands ("n",
		// "npc"), which the market visits for the black market's Cooldown with three
		// of the config's components that cost something; the visited sector's stock is new. The answer
		// names the sector "t", its state "s" and the goods "i"; none when there is no such sector.
		object BlackMarketSearchComplete(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			SetSector(player, args);
			Dictionary<string, object> meta = Blob(player, "meta");
			Dictionary<string, object> stored = Part(meta, "s");
			Dictionary<string, string> visits = new Dictionary<string, string> { { "n", "bmnpt" }, { "npc", "bmnpcpt" } };
			Dictionary<string, object> sectors = (Dictionary<string, object>)((Dictionary<string, object>)m_config["metaMap"])["Sectors"];
			foreach (KeyValuePair<string, object> sector in sectors)
			{
				string state = (stored.ContainsKey(sector.Key) ? stored[sector.Key] : ((Dictionary<string, object>)sector.Value)["State"]).ToString();
				if (!visits.ContainsKey(state))
				{
					continue;
				}
				Dictionary<string, object> market = Sector(args["id"].ToString());
				string visit = visits[state] + "," + args["ts"] + "," + (market.ContainsKey("Cooldown") ? market["Cooldown"] : 0);
				List<object> goods = new List<object>();
				foreach (KeyValuePair<string, object> component in (Dictionary<string, object>)m_config["components"])
				{
					if (goods.Count < 3 && Array.Exists(Numbers(((Dictionary<string, object>)component.Value).GetValueOrDefault("Cost")), n => n != 0))
					{
						goods.Add(component.Key);
					}
				}
				stored[sector.Key] = visit;
				Part(meta, "bm")[sector.Key] = goods;
				Part(meta, "pu").Remove(sector.Key);
				return new Dictionary<string, object> { { "t", Convert.ToInt64(sector.Key) }, { "s", visit }, { "i", goods } };
			}
			return new Dictionary<string, object>();
		}

		// The upgrade of the sector's operation to its next level starts for the current level's
		// UpgradeCost (levels count from 1); false at the last level. The sector runs it from the
		// start sent for the operation's UpgradeDuration, stored as the client stores it: "ou,ts,duration,-1".
		object StartOperationUpgrade(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			string id = args["id"].ToString();
			List<object> levels = OperationLevels(id);
			int level = OperationLevel(player, id);
			long[] resources = Resources(player);
			if (level >= levels.Count || !Spend(resources, Numbers(((Dictionary<string, object>)levels[level - 1])["UpgradeCost"])))
			{
				return false;
			}
			Dictionary<string, object> operations = (Dictionary<string, object>)((Dictionary<string, object>)m_config["metaMap"])["Operations"];
			object duration = ((Dictionary<string, object>)operations[Sector(id)["Operation"].ToString()]).GetValueOrDefault("UpgradeDuration", 0L);
			Part(Blob(player, "meta"), "s")[id] = STATE_OPERATION_UPGRADE + "," + args["ts"] + "," + duration + ",-1";
			return Keep(player, resources);
		}

		object OperationUpgrade(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			string id = args["id"].ToString();
			Part(Blob(player, "meta"), "l")[id] = (long)Math.Min(OperationLevel(player, id) + 1, OperationLevels(id).Count);
			SetSector(player, args);
			return Keep(player, Resources(player));
		}

		// The black market opens for metaMap.SmugglerUnlock's Cost, or its BattlePointsCost in tier
		// points ("p"), and gives its Items.
		object UnlockBlackMarket(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> unlock = (Dictionary<string, object>)((Dictionary<string, object>)m_config["metaMap"])["SmugglerUnlock"];
			Dictionary<string, object> blob = Blob(player, "player");
			long[] resources = Resources(player);
			long points = Points(blob);
			if ((bool)args["p"])
			{
				points -= Convert.ToInt64(unlock["BattlePointsCost"]);
				if (points < 0)
				{
					return false;
				}
			}
			else if (!Spend(resources, Numbers(unlock["Cost"])))
			{
				return false;
			}
			Dictionary<string, object> inventory = Part(blob, "i");
			foreach (object item in (List<object>)unlock["Items"])
			{
				inventory[item.ToString()] = (inventory.ContainsKey(item.ToString()) ? Convert.ToInt64(inventory[item.ToString()]) : 0) + 1;
			}
			SetPoints(blob, points);
			SetSector(player, args);
			Dictionary<string, object> answer = Keep(player, resources);
			answer["p"] = points;
			return answer;
		}

		// The map goes back to the tutorial's start: every sector in the state the config starts it
		// in, operations at their first level. The answer is the map as MetaData reads it.
		static object ResetMeta(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> meta = Blob(player, "meta");
			meta["s"] = new Dictionary<string, object>();
			meta["l"] = new Dictionary<string, object>();
			return meta;
		}

		// The names of the players on the map, as they are now.
		object UpdatePlayers(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> players = Part(Blob(player, "meta"), "p");
			foreach (string id in new List<string>(players.Keys))
			{
				Dictionary<string, object> other = m_players.Load(int.Parse(id));
				if (other != null)
				{
					players[id] = new Dictionary<string, object> { { "n", other["name"] } };
				}
			}
			return players;
		}

		Dictionary<string, object> Sector(string id)
		{
			Dictionary<string, object> sectors = (Dictionary<string, object>)((Dictionary<string, object>)m_config["metaMap"])["Sectors"];
			if (!sectors.ContainsKey(id))
			{
				throw new Refused(ERROR_FAILURE);
			}
			return (Dictionary<string, object>)sectors[id];
		}

		// The levels of the sector's operation (config metaMap.Operations); none for a sector without one.
		List<object> OperationLevels(string sectorId)
		{
			Dictionary<string, object> sector = Sector(sectorId);
			Dictionary<string, object> operations = (Dictionary<string, object>)((Dictionary<string, object>)m_config["metaMap"])["Operations"];
			return sector.ContainsKey("Operation") ? (List<object>)((Dictionary<string, object>)operations[sector["Operation"].ToString()])["Levels"] : new List<object>();
		}

		static int OperationLevel(Dictionary<string, object> player, string sectorId)
		{
			Dictionary<string, object> levels = Part(Blob(player, "meta"), "l");
			return levels.ContainsKey(sectorId) ? Convert.ToInt32(levels[sectorId]) : 1;
		}

		// metaMap.AttackCost at the player's command rank (the last one above the list).
		object AttackCost(Dictionary<string, object> player)
		{
			Dictionary<string, object> blob = Blob(player, "player");
			List<object> costs = (List<object>)((Dictionary<string, object>)m_config["metaMap"])["AttackCost"];
			return costs[Math.Clamp((blob.ContainsKey("cr") ? Convert.ToInt32(blob["cr"]) : 1) - 1, 0, costs.Count - 1)];
		}

		long Rating(Dictionary<string, object> player)
		{
			Dictionary<string, object> blob = Blob(player, "player");
			return blob.ContainsKey("rt") ? Convert.ToInt64(blob["rt"]) : m_settings.ContainsKey("RatingStartingAmount") ? Convert.ToInt64(m_settings["RatingStartingAmount"]) : 0;
		}

		// The resources kept as the player's, answered as {r}.
		static Dictionary<string, object> Keep(Dictionary<string, object> player, long[] resources)
		{
			SetResources(Blob(player, "player"), resources);
			return new Dictionary<string, object> { { "r", resources } };
		}

		static object SaveIn(Dictionary<string, object> blob, string key, object value)
		{
			blob[key] = value;
			return true;
		}

		// An item added to the list under key (made when it is not there).
		static object AddTo(Dictionary<string, object> lists, string key, object item)
		{
			List<object> list = lists.ContainsKey(key) ? (List<object>)lists[key] : new List<object>();
			list.Add(item);
			lists[key] = list;
			return true;
		}
	}
}
