// Stand-in for the game's server: the end of a fight (combat/complete). The result, as the
// attacker's client worked it out, is kept with the attacker; a player whose base was attacked finds
// the invasion in its inbox, and the attacker an attack entry in its own.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public sealed partial class Actions
	{
		void AddCombat()
		{
			m_actions["combat/complete"] = CompleteCombat;
		}

		// The loot ("lr") goes to the attacker's resources and the merits ("mt") to its influence, the
		// XP to its tier points; its rating moves by "rt", the support powers used ("pw") leave its own,
		// and a tutorial target beaten is a battle less in "it". A player attacked gets the invasion
		// ("inv", with the attacker's id and name, and the code of the fight's record, kept with the
		// replays, as its metadata) and its rating moves by the invasion's "drt"; the walls it shot down
		// (the invasion's "w") join its destroyed walls ("dw"), which its repair saves empty. The answer
		// is the outcome kept (w, xp, rt, m), with the attacker's resources and points.
		object CompleteCombat(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> blob = Blob(player, "player");
			long[] resources = Resources(player);
			long[] loot = Numbers(args["lr"]);
			for (int i = 0; i < loot.Length; ++i)
			{
				resources[i] += loot[i];
			}
			resources[RESOURCE_INFLUENCE] += Convert.ToInt64(args["mt"]);
			SetResources(blob, resources);
			long points = Points(blob) + Convert.ToInt64(args["xp"]);
			SetPoints(blob, points);
			blob["rt"] = Rating(player) + Convert.ToInt64(args["rt"]);
			// each support power used ("pw", by template) takes the first of that template built (state 2, or its time come)
			List<object> powers = blob.ContainsKey("pw") ? (List<object>)blob["pw"] : new List<object>();
			foreach (object used in (List<object>)args["pw"])
			{
				int built = powers.FindIndex(p => ((Dictionary<string, object>)p)["t"].ToString() == used.ToString()
					&& (Convert.ToInt64(((Dictionary<string, object>)p)["s"]) == 2 || Convert.ToInt64(((Dictionary<string, object>)p)["m"]) <= Players.Now()));
				if (built >= 0)
				{
					powers.RemoveAt(built);
				}
			}

			int uid = Convert.ToInt32(args["uid"]);
			// a tutorial battle won: its bit of "it" is cleared
			int battle = ((List<object>)((Dictionary<string, object>)m_config["tutorial"])["InitialTargets"]).FindIndex(t => Convert.ToInt32(((Dictionary<string, object>)t)["Target"]) == uid);
			if ((bool)args["w"] && battle >= 0 && blob.ContainsKey("it"))
			{
				blob["it"] = Convert.ToInt64(blob["it"]) & ~(1L << battle);
			}
			Dictionary<string, object> target = uid == Convert.ToInt32(player["id"]) ? null : m_players.Load(uid);
			if (target != null)
			{
				Dictionary<string, object> invasion = (Dictionary<string, object>)args["inv"];
				invasion["i"] = player["id"];
				invasion["n"] = player["name"];
				// the fight's record, kept under a code of its own that the invasion names
				string code = Guid.NewGuid().ToString("N");
				m_players.SaveRecord("replays", code, (Dictionary<string, object>)args["replay"]);
				AddToInbox(target, player, "inv", invasion)["metadata"] = code;
				Dictionary<string, object> targetBlob = Blob(target, "player");
				targetBlob["rt"] = Rating(target) + Convert.ToInt64(invasion["drt"]);
				Dictionary<string, object> destroyed = Part(Blob(target, "world"), "dw");
				destroyed["v"] = 1L;
				destroyed = Part(destroyed, "w");
				foreach (KeyValuePair<string, object> type in (Dictionary<string, object>)((Dictionary<string, object>)invasion["w"])["w"])
				{
					Dictionary<string, object> cells = Part(destroyed, type.Key), shot = (Dictionary<string, object>)type.Value;
					foreach (string axis in new[] { "x", "y" })
					{
						cells[axis] = string.Join(",", new[] { cells.ContainsKey(axis) ? cells[axis] : "", shot[axis] }.Where(c => c.ToString().Length > 0));
					}
				}
				m_players.Save(target);
				AddToInbox(player, player, "atk", new Dictionary<string, object>
				{
					{ "i", uid }, { "n", target["name"] }, { "cr", targetBlob.ContainsKey("cr") ? targetBlob["cr"] : 1L },
					{ "rt", targetBlob["rt"] }, { "w", args["w"] }, { "lr", args["lr"] },
				});
			}
			return new Dictionary<string, object>
			{
				{ "w", args["w"] }, { "xp", args["xp"] }, { "rt", args["rt"] }, { "m", args["m"] }, { "r", resources }, { "p", points },
			};
		}
	}
}
