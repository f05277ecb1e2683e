// Stand-in for the game's server: the rest of the "mechs" service (rpc/Mechs.cs), on the mechs of
// the player blob ("md"."m": mech id -> {t, d, l, ...} as MechData keeps them: "rs"/"re"/"ra"/"rb"
// the repair's start, end, auto flag and boost, "ut" the upgrade's start, "up" the level-up screen
// pending, "pc" the end times of the power cells recharging).
using System;
using System.Collections.Generic;

namespace GameServer
{
	public sealed partial class Actions
	{
		void AddMechs()
		{
			m_actions["mechs/start_repair"] = StartRepair;
			m_actions["mechs/complete_repair"] = (p, a) => CompleteRepair(Mech(p, a["mech_id"].ToString()));
			m_actions["mechs/skip_repairing"] = SkipRepairs;
			m_actions["mechs/skip_repair"] = SkipRepairs;
			m_actions["mechs/start_upgrade"] = StartMechUpgrade;
			m_actions["mechs/complete_upgrade"] = CompleteMechUpgrade;
			m_actions["mechs/clear_upgrade_pending"] = (p, a) => { Mech(p, a["mech_id"].ToString()).Remove("up"); return true; };
			m_actions["mechs/use_power_cell"] = UsePowerCell;
			m_actions["mechs/upgrade_slot"] = UpgradeSlot;
			m_actions["mechs/buy_certificate"] = BuyCertificate;
		}

		// The mech's loadout slot ("s": type index -> level) rises to the level researched, for that
		// level's Cost and RequiredXP tier points (config "tree"."LoadoutSlots", the first level
		// researched being 2). A level with an UpgradeTime is researched first: it runs from the
		// client's time (the player's "rs", keyed as ResearchData keys it), and the slot rises when it
		// is sent again, the time still left then (a skip) costing influence on settings.RigUpgradeConversion.
		object UpgradeSlot(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> mech = Mech(player, args["mech_id"].ToString());
			int level = Convert.ToInt32(args["level"]);
			string type = COMPONENT_TYPES[Convert.ToInt32(args["slot"])];
			Dictionary<string, object> slot = ((List<object>)((Dictionary<string, object>)m_config["tree"])["LoadoutSlots"]).ConvertAll(s => (Dictionary<string, object>)s).Find(s => s["Name"].ToString() == type);
			List<object> levels = slot != null ? (List<object>)slot["Levels"] : new List<object>();
			if (level - 2 < 0 || level - 2 >= levels.Count)
			{
				return false;
			}
			Dictionary<string, object> next = (Dictionary<string, object>)levels[level - 2];
			Dictionary<string, object> blob = Blob(player, "player");
			Dictionary<string, object> research = Part(blob, "rs");
			string key = args["mech_id"] + ":" + type + ":" + (level - 2);
			long time = Convert.ToInt64(next.ContainsKey("UpgradeTime") ? next["UpgradeTime"] : 0L);
			long now = Convert.ToInt64(args["time"]);
			if (research.ContainsKey(key))
			{
				long[] owned = Resources(player);
				long[] price = new long[owned.Length];
				price[RESOURCE_INFLUENCE] = Bribe((int)(Convert.ToInt64(research[key]) + time - now), Floats(m_settings["RigUpgradeConversion"]));
				if (!Spend(owned, price))
				{
					return false;
				}
				research.Remove(key);
				Part(mech, "s")[args["slot"].ToString()] = level;
				return Keep(player, blob, owned, Points(blob));
			}
			long points = Points(blob) - Convert.ToInt64(next.ContainsKey("RequiredXP") ? next["RequiredXP"] : 0L);
			long[] resources = Resources(player);
			if (points < 0 || !Spend(resources, next.ContainsKey("Cost") ? Numbers(next["Cost"]) : new long[0]))
			{
				return false;
			}
			if (time > 0)
			{
				research[key] = now;
			}
			else
			{
				Part(mech, "s")[args["slot"].ToString()] = level;
			}
			return Keep(player, blob, resources, points);
		}

		// The mech takes the certificate (config "tree"."Certificates", by CertType) for its
		// RequiredXP tier points.
		object BuyCertificate(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> mech = Mech(player, args["mech_id"].ToString());
			string type = args["cert"].ToString();
			Dictionary<string, object> cert = ((List<object>)((Dictionary<string, object>)m_config["tree"])["Certificates"]).ConvertAll(c => (Dictionary<string, object>)c).FindLast(c => type.Equals(c["CertType"]));
			List<object> owned = mech.ContainsKey("c") ? (List<object>)mech["c"] : new List<object>();
			Dictionary<string, object> blob = Blob(player, "player");
			long points = Points(blob) - Convert.ToInt64(cert != null && cert.ContainsKey("RequiredXP") ? cert["RequiredXP"] : 0L);
			if (cert == null || owned.Contains(type) || points < 0)
			{
				return false;
			}
			owned.Add(type);
			mech["c"] = owned;
			SetPoints(blob, points);
			return new Dictionary<string, object> { { "p", points } };
		}

		// The repair starts for what the mech's template asks for its damage, or for influence when
		// the client paid that ("cc", a plasma repair, priced as skipping the repair), free when a
		// repair drone does it ("auto"), and lasts the template's RepairTime.
		object StartRepair(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> mech = Mech(player, args["mech_id"].ToString());
			long[] resources = Resources(player);
			bool auto = (bool)args["auto"];
			long[] cost = args.ContainsKey("cc") && Numbers(args["cc"])[RESOURCE_INFLUENCE] != 0 ? RepairBribe(player, mech, resources.Length) : RepairCost(mech);
			if (mech.ContainsKey("re") || (!auto && !Spend(resources, cost)))
			{
				return false;
			}
			if (Convert.ToInt32(args["id"]) != 0)
			{
				mech["rb"] = args["id"];
			}
			long start = Convert.ToInt64(args["time"]);
			mech["rs"] = start;
			mech["re"] = start + (long)Math.Ceiling(RepairSeconds(player, mech));
			mech["ra"] = auto;
			return Keep(player, resources);
		}

		// The mech is whole again.
		static object CompleteRepair(Dictionary<string, object> mech)
		{
			foreach (string key in new[] { "rs", "re", "ra" })
			{
				mech.Remove(key);
			}
			mech["d"] = 0.0;
			return true;
		}

		// The repairs of the mechs finished now, for influence: for each, the wait of its repair
		// time times its share of damage, priced on settings.RepairConversion (as CostUtils does).
		object SkipRepairs(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			List<Dictionary<string, object>> mechs = ((List<object>)args["mech_ids"]).ConvertAll(id => Mech(player, id.ToString()));
			long[] resources = Resources(player);
			long[] price = new long[resources.Length];
			foreach (Dictionary<string, object> mech in mechs)
			{
				price[RESOURCE_INFLUENCE] += RepairBribe(player, mech, resources.Length)[RESOURCE_INFLUENCE];
			}
			if (!Spend(resources, price))
			{
				return false;
			}
			mechs.ForEach(mech => CompleteRepair(mech));
			return Keep(player, resources);
		}

		// The mech's next template (its upgrade chain in config "upgrades") is bought for its Cost
		// and RequiredXP tier points, its credits waived when it asks tier points (as the client's
		// MechTemplate.Cost); the upgrade runs from the time sent.
		object StartMechUpgrade(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> mech = Mech(player, args["mech_id"].ToString());
			string next = NextOf(mech["t"].ToString());
			Dictionary<string, object> blob = Blob(player, "player");
			long points = Points(blob) - Convert.ToInt64(next != null ? Field(next, "RequiredXP") ?? 0L : 0L);
			long[] resources = Resources(player);
			long[] cost = next != null ? Numbers(Field(next, "Cost")) : null;
			if (cost != null && cost.Length > 1 && Convert.ToInt64(Field(next, "RequiredXP") ?? 0L) != 0)
			{
				cost[1] = 0;
			}
			if (next == null || mech.ContainsKey("ut") || points < 0 || !Spend(resources, cost))
			{
				return false;
			}
			mech["ut"] = args["time"];
			return Keep(player, blob, resources, points);
		}

		// The upgrade ends: the mech becomes its next template, with the level-up screen pending.
		// Ended early ("bribe"), the time left costs influence on settings.RigUpgradeConversion.
		object CompleteMechUpgrade(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> mech = Mech(player, args["mech_id"].ToString());
			string next = NextOf(mech["t"].ToString());
			long[] resources = Resources(player);
			if (next == null || !mech.ContainsKey("ut"))
			{
				return false;
			}
			long left = Convert.ToInt64(mech["ut"]) + Convert.ToInt64(Field(next, "UpgradeTime") ?? 0L) - Convert.ToInt64(args["time"]);
			long[] price = new long[resources.Length];
			price[RESOURCE_INFLUENCE] = (bool)args["bribe"] ? Bribe((int)left, Floats(m_settings["RigUpgradeConversion"])) : 0;
			if (!Spend(resources, price))
			{
				return false;
			}
			mech["t"] = next;
			mech.Remove("ut");
			mech["up"] = true;
			return Keep(player, resources);
		}

		// A power cell spent on the mech deployed: one of the player's own from the inventory ("i"),
		// else one of the mech's charged cells (settings.MechMaxCells), which recharges for the
		// template's PowerCellRechargeTime after the ones spent before it.
		object UsePowerCell(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			if ((bool)args["i"])
			{
				Dictionary<string, object> inventory = Part(Blob(player, "player"), "i");
				foreach (Dictionary<string, object> pack in ((Dictionary<string, object>)m_config["powerCells"]).Values)
				{
					string cell = ((Dictionary<string, object>)pack["PowerCells"])["Item"].ToString();
					if (inventory.ContainsKey(cell) && Convert.ToInt64(inventory[cell]) > 0)
					{
						inventory[cell] = Convert.ToInt64(inventory[cell]) - 1;
						return true;
					}
				}
				return false;
			}
			Dictionary<string, object> mech = Mech(player, args["id"].ToString());
			long now = Convert.ToInt64(args["ts"]);
			List<object> charging = mech.ContainsKey("pc") ? (List<object>)mech["pc"] : new List<object>();
			charging.RemoveAll(end => Convert.ToInt64(end) <= now);
			if (charging.Count >= (m_settings.ContainsKey("MechMaxCells") ? Convert.ToInt32(m_settings["MechMaxCells"]) : 3))
			{
				return false;
			}
			long start = charging.Count > 0 ? Math.Max(now, Convert.ToInt64(charging[charging.Count - 1])) : now;
			charging.Add(start + Convert.ToInt64(Field(mech["t"].ToString(), "PowerCellRechargeTime") ?? 0L));
			mech["pc"] = charging;
			return true;
		}

		// Keeps the resources and the tier points, and answers both.
		static Dictionary<string, object> Keep(Dictionary<string, object> player, Dictionary<string, object> blob, long[] resources, long points)
		{
			SetPoints(blob, points);
			Dictionary<string, object> answer = Keep(player, resources);
			answer["p"] = points;
			return answer;
		}

		// The influence that a mech's repair costs to skip: the wait of its repair time times its
		// share of damage, priced on settings.RepairConversion (as CostUtils does).
		long[] RepairBribe(Dictionary<string, object> player, Dictionary<string, object> mech, int count)
		{
			long[] price = new long[count];
			int seconds = (int)Math.Ceiling(RepairSeconds(player, mech) * DamageShare(mech));
			price[RESOURCE_INFLUENCE] = Bribe(seconds, Floats(m_settings["RepairConversion"]));
			return price;
		}

		// The mech's repair time as Mech.repairTime has it: the tutorial's RepairTimeOverrideSeconds
		// until the player has done its RepairTimeOverrideStage (config "tutorial"; the player's
		// tutorial "t"."d"), else the template's RepairTime, times the RepairBonus of the repair drone
		// (config "boosts", the one the player holds in "b" as "id:rb", rb the mech's repair id), rounded up.
		double RepairSeconds(Dictionary<string, object> player, Dictionary<string, object> mech)
		{
			Dictionary<string, object> tutorial = (Dictionary<string, object>)m_config["tutorial"];
			long stage = Convert.ToInt64(tutorial.ContainsKey("RepairTimeOverrideStage") ? tutorial["RepairTimeOverrideStage"] : 0L);
			Dictionary<string, object> done = Part(Blob(player, "player"), "t");
			if (stage != 0 && !(done.ContainsKey("d") && ((List<object>)done["d"]).Exists(id => Convert.ToInt64(id) == stage)))
			{
				return Convert.ToDouble(tutorial["RepairTimeOverrideSeconds"]);
			}
			double bonus = 1;
			foreach (string boost in mech.ContainsKey("rb") ? Part(Blob(player, "player"), "b").Keys : new Dictionary<string, object>().Keys)
			{
				string[] held = boost.Split(':');
				bonus = held.Length > 1 && held[1] == mech["rb"].ToString() ? Convert.ToDouble(Field(held[0], "RepairBonus") ?? 1.0) : bonus;
			}
			return Math.Ceiling(Convert.ToDouble(Field(mech["t"].ToString(), "RepairTime") ?? 0L) * bonus);
		}

		// The mech of that id; an unknown one is refused.
		static Dictionary<string, object> Mech(Dictionary<string, object> player, string id)
		{
			Dictionary<string, object> mechs = Part(Part(Blob(player, "player"), "md"), "m");
			if (!mechs.ContainsKey(id))
			{
				throw new Refused(ERROR_FAILURE);
			}
			return (Dictionary<string, object>)mechs[id];
		}

		// MechData.getDamagePercent: the damage over the template's BaseHealth, at most 1.
		double DamageShare(Dictionary<string, object> mech)
		{
			double health = Convert.ToDouble(Field(mech["t"].ToString(), "BaseHealth") ?? 0L);
			return health > 0 ? Math.Clamp(Convert.ToDouble(mech.ContainsKey("d") ? mech["d"] : 0.0) / health, 0, 1) : 0;
		}

		// MechData.getRepairCost: per resource, RepairCostsPerHealth times the damage and
		// RepairCostsPerPercentage times its percent, rounded up.
		long[] RepairCost(Dictionary<string, object> mech)
		{
			string template = mech["t"].ToString();
			double damage = Convert.ToDouble(mech.ContainsKey("d") ? mech["d"] : 0.0);
			float[] perHealth = Field(template, "RepairCostsPerHealth") != null ? Floats(Field(template, "RepairCostsPerHealth")) : new float[0];
			float[] perPercent = Field(template, "RepairCostsPerPercentage") != null ? Floats(Field(template, "RepairCostsPerPercentage")) : new float[0];
			long[] cost = new long[Math.Max(perHealth.Length, perPercent.Length)];
			for (int i = 0; i < cost.Length; ++i)
			{
				cost[i] = (long)Math.Ceiling((i < perHealth.Length ? perHealth[i] * damage : 0) + (i < perPercent.Length ? perPercent[i] * DamageShare(mech) * 100 : 0));
			}
			return cost;
		}

		// The template after this one in its upgrade chain (config "upgrades"); null at the end.
		string NextOf(string template)
		{
			foreach (object chain in ((Dictionary<string, object>)m_config["upgrades"]).Values)
			{
				List<object> levels = (List<object>)chain;
				int at = levels.IndexOf(template);
				if (at >= 0 && at + 1 < levels.Count)
				{
					return levels[at + 1].ToString();
				}
			}
			return null;
		}
	}
}
