// Stand-in for the game's server: the remaining actions of the smaller services (world, user,
// player, pvp, zonewar, coop_battle, replay, promo). Records that players share are kept by
// Players (transfer codes, zone wars, replays).
using System;
using System.Collections.Generic;

namespace GameServer
{
	public sealed partial class Actions
	{
		void AddServices()
		{
			m_actions["world/upgrade_walls"] = UpgradeWalls;
			m_actions["user/transfer"] = Transfer;
			m_actions["pvp/match"] = Match;
			m_actions["pvp/lookup"] = (p, a) => PlayerInfos(p, (List<object>)a["uids"], 0, new List<object>());
			m_actions["zonewar/fetch"] = (p, a) => new Dictionary<string, object> { { "result", true }, { "state", m_players.LoadRecord("zonewars", a["a"].ToString()) } };
			m_actions["zonewar/add_member"] = (p, a) => Place(a, a["x"] + "," + a["y"]);
			m_actions["zonewar/remove_member_placement"] = (p, a) => Place(a, null);
			m_actions["coop_battle/fetch"] = CoopFetch;
			m_actions["replay/get"] = (p, a) => (object)m_players.LoadRecord("replays", a["code"].ToString()) ?? false;
			m_actions["promo/list"] = PromoList;
			m_actions["player/buy_promo"] = BuyPromo;
		}

		// The walls of that template go up to the next of its chain: the player holds one of it
		// (which the walls take their template from), bought as a structure's upgrade is, once for
		// each bundle (BundleSize) of the walls held and placed, as ObjectTemplate.UpgradeCost
		// prices it.
		object UpgradeWalls(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			string next = NextOf(args["id"].ToString());
			long[] resources = Resources(player);
			if (next == null)
			{
				return false;
			}
			Dictionary<string, object> inventory = Part(Blob(player, "player"), "i");
			string root = args["id"].ToString();
			while (Field(root, "Base") != null)
			{
				root = Field(root, "Base").ToString();
			}
			Dictionary<string, object> world = Blob(player, "world");
			Dictionary<string, long> placed = WallCounts(world.ContainsKey("w") ? world["w"] : null);
			long bundles = ((inventory.ContainsKey(root) ? Convert.ToInt64(inventory[root]) : 0) + (placed.ContainsKey(root) ? placed[root] : 0)) / Math.Max(1, Convert.ToInt64(Field(next, "BundleSize") ?? 1L));
			long[] price = UpgradePrice(next, (bool)args["instant"], resources.Length);
			for (int i = 0; i < price.Length; ++i)
			{
				price[i] *= bundles;
			}
			if (!Spend(resources, price))
			{
				return false;
			}
			inventory[next] = (inventory.ContainsKey(next) ? Convert.ToInt64(inventory[next]) : 0) + 1;
			return Keep(player, resources);
		}

		// Moving an account to another device: with no code, a new code for the player's account
		// ({code}); with a code, the account it names ({id, name}); redeemed, the account takes the
		// password sent, the code is used up and the answer is {id}, or {collision, name} when it
		// is the player's own account.
		object Transfer(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			if (args == null || !args.ContainsKey("code"))
			{
				if (player.ContainsKey("transfer"))
				{
					m_players.SaveRecord("transfers", player["transfer"].ToString(), null);
				}
				string code = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
				player["transfer"] = code;
				m_players.SaveRecord("transfers", code, new Dictionary<string, object> { { "uid", player["id"] } });
				return new Dictionary<string, object> { { "code", code } };
			}
			string sent = args["code"].ToString().Trim().ToUpperInvariant();
			Dictionary<string, object> transfer = m_players.LoadRecord("transfers", sent);
			Dictionary<string, object> account = transfer != null ? m_players.Load(Convert.ToInt32(transfer["uid"])) : null;
			if (account == null)
			{
				throw new Refused(ERROR_FAILURE);
			}
			if (!args.ContainsKey("redeem"))
			{
				return new Dictionary<string, object> { { "id", account["id"] }, { "name", account["name"] } };
			}
			if (account["id"].ToString() == player["id"].ToString())
			{
				return new Dictionary<string, object> { { "collision", "self" }, { "name", account["name"] } };
			}
			account["password"] = args["password"];
			account.Remove("transfer");
			m_players.Save(account);
			m_players.SaveRecord("transfers", sent, null);
			return new Dictionary<string, object> { { "id", account["id"] } };
		}

		// Players to fight or befriend: those asked for ("include") first, then the others of the
		// nearest rating, leaving out "exclude" and the player, as many as asked.
		object Match(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			List<object> include = args.ContainsKey("include") ? (List<object>)args["include"] : new List<object>();
			int count = args.ContainsKey("count") ? Convert.ToInt32(args["count"]) : include.Count;
			return PlayerInfos(player, include, count, args.ContainsKey("exclude") ? (List<object>)args["exclude"] : new List<object>());
		}

		// uid -> {id, name, cr, rt, a_id} for the players named, then others up to count.
		Dictionary<string, object> PlayerInfos(Dictionary<string, object> player, List<object> named, int count, List<object> exclude)
		{
			List<Dictionary<string, object>> all = m_players.All();
			all.RemoveAll(o => o["id"].ToString() == player["id"].ToString() || exclude.Exists(e => e.ToString() == o["id"].ToString()));
			long rating = Rating(player);
			Func<Dictionary<string, object>, long> order = o => named.Exists(n => n.ToString() == o["id"].ToString()) ? -1 : Math.Abs(Rating(o) - rating);
			all.Sort((a, b) => order(a).CompareTo(order(b)));
			Dictionary<string, object> found = new Dictionary<string, object>();
			foreach (Dictionary<string, object> other in all)
			{
				if (order(other) < 0 || found.Count < count)
				{
					Dictionary<string, object> info = Info(other);
					info["id"] = other["id"];
					// no alliance, no a_id (the client reads a missing key as none)
					if (Blob(other, "player").ContainsKey("ally"))
					{
						info["a_id"] = Blob(other, "player")["ally"];
					}
					found[other["id"].ToString()] = info;
				}
			}
			return found;
		}

		// A member placed on a hex of the alliance's running zone war ("x,y"), or taken off it;
		// false when the alliance has no war running.
		object Place(Dictionary<string, object> args, string position)
		{
			Dictionary<string, object> war = m_players.LoadRecord("zonewars", args["a"].ToString());
			if (war == null)
			{
				return false;
			}
			string member = args["m"].ToString();
			if (position == null)
			{
				Part(war, "m_positions").Remove(member);
			}
			else
			{
				Part(war, "m_positions")[member] = position;
				Part(war, "m_defense")[member] = args["d"];
			}
			m_players.SaveRecord("zonewars", args["a"].ToString(), war);
			return true;
		}

		// The alliance's attacks on the target so far: {data: {p: member -> [percent]}}.
		object CoopFetch(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> coop = Part(Alliance(args["id"].ToString()), "coop");
			string target = args["target"].ToString();
			return new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "p", coop.ContainsKey(target) ? coop[target] : new Dictionary<string, object>() } } } };
		}

		// The promotions of the config ("promotions", when it has them), less the ones the player
		// bought ("pb").
		object PromoList(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> bought = Part(Blob(player, "player"), "pb");
			List<object> promos = m_config.ContainsKey("promotions") ? new List<object>((List<object>)m_config["promotions"]) : new List<object>();
			promos.RemoveAll(p => bought.ContainsKey(((Dictionary<string, object>)p)["id"].ToString()));
			return promos;
		}

		// A promotion of the config bought once; false for one the config does not have or that
		// was bought.
		object BuyPromo(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			string id = args["id"].ToString();
			Dictionary<string, object> bought = Part(Blob(player, "player"), "pb");
			if (!((List<object>)PromoList(player, args)).Exists(p => ((Dictionary<string, object>)p)["id"].ToString() == id))
			{
				return false;
			}
			bought[id] = Players.Now();
			return Keep(player, Resources(player));
		}

		// The price of a structure's upgrade to next: its Cost, or at once the time skip of its
		// BuildTime and the premium value of its Cost in influence (as UpgradeInfoController prices it).
		long[] UpgradePrice(string next, bool instant, int count)
		{
			long[] cost = Numbers(Field(next, "Cost"));
			if (!instant)
			{
				return cost;
			}
			long[] premium = new long[count];
			premium[RESOURCE_INFLUENCE] = Bribe(Convert.ToInt32(Field(next, "BuildTime") ?? 0L), Floats(m_settings["BuildConversion"])) + PremiumFor(cost);
			return premium;
		}
	}
}
