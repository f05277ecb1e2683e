using System.Collections.Generic;
using UnityEngine;
using settings;
using world;

namespace combat
{
	/// <summary>
	/// Works out a fight's outcome: as the target's structures fall, the XP they give, the loot
	/// they held and the share of the base destroyed; at the end, the merits, the rating, the
	/// support powers used and the tutorial's or the sector's progress, applied to the player and
	/// sent to the server in one call, whose answer fills CombatComplete.
	/// </summary>
	public static class CombatResult
	{
		private static int s_xp;
		private static float s_startTime;
		private static int[] s_resourcesDestroyed = new int[Player.RESOURCE_COUNT];
		// The game ids of the target's structures destroyed, the invasion's kill list.
		private static List<string> s_killed = new List<string>();

		/// <summary>
		/// A fight starts: nothing answered yet, and the merit goals counted afresh.
		/// </summary>
		public static void begin()
		{
			CombatComplete.Complete = false;
			CombatComplete.Win = false;
			CombatComplete.Xp = 0;
			CombatComplete.AdditionalBattlePoints = 0;
			CombatComplete.Rating = 0;
			CombatComplete.Merit = new Dictionary<string, float>();
			CombatComplete.Rewards = null;
			s_xp = 0;
			s_startTime = Time.time;
			s_resourcesDestroyed = new int[Player.RESOURCE_COUNT];
			s_killed.Clear();
			MeritTemplate.InitForCombat();
		}

		/// <summary>
		/// The target's base is built: a player's command rank, and what can be looted from it: a
		/// tutorial's or a bot's loot as the balance gives it, else the target's resources above the
		/// share that its invasion protection keeps.
		/// </summary>
		public static void targetLoaded()
		{
			Player target = Player.getPlayer(UserSerialization.ELocation.Away);
			if (!CombatState.Bot)
			{
				// The away player keeps no command rank: a player target's is read from its blob.
				CombatState.TargetCommandRank = Mathf.Max(1, SettingsReader.getPossibleInt((Dictionary<string, object>)UserSerialization.GetPlayerBlob(UserSerialization.ELocation.Away), Player.PLAYER_COMMAND_RANK));
			}
			int[] available = CombatState.instance.CombatResources.AttackerLootAvailable;
			if (CombatState.Bot)
			{
				BalanceSettings.Seed seed = new BalanceSettings.Seed(CombatState.TargetUserId, Mathf.Max(0, CombatState.MetaSectorId));
				BalanceSettings.calculateLoot(CombatState.TargetCommandRank, seed, true, CombatState.Type == CombatState.EType.Arena).CopyTo(available, 0);
				return;
			}
			int level = InvasionCalculation.commandShipLevel(UserSerialization.GetWorldBlob(UserSerialization.ELocation.Away));
			int[] safe = BalanceSettings.getInvasionProtection(CombatState.TargetCommandRank).GetProtectedResources(Settings.getResourceCaps(level));
			for (int i = 0; i < Player.RESOURCE_INFLUENCE; ++i)
			{
				available[i] = Mathf.Max(0, target.getResource(i) - safe[i]);
			}
		}

		/// <summary>
		/// One of the target's structures fell: its XP, the loot of its resource (each structure of
		/// a resource holds an equal share of what can be looted), and the share of the base
		/// destroyed.
		/// </summary>
		public static void structureDestroyed(ObjectTemplate template, int gameId)
		{
			CombatState state = CombatState.instance;
			s_xp += template.XP;
			s_killed.Add(gameId.ToString());
			int[] resources = template.getResources();
			if (utils.CostUtils.numCosts(resources) != 0)
			{
				int i = utils.CostUtils.nonZeroIndex(resources);
				s_resourcesDestroyed[i]++;
				CombatResources loot = state.CombatResources;
				loot.LootedByAttacker[i] = loot.AttackerLootAvailable[i] * s_resourcesDestroyed[i] / Mathf.Max(1, state.ResourceStructures[i]);
			}
			state.DamagePercent = 100f * s_killed.Count / UserSerialization.numObjects(UserSerialization.ELocation.Away);
		}

		/// <summary>
		/// The fight ended (win: the target's base fell). The player takes the loot, the XP up to
		/// its battle cap, the merits and the new rating; a tutorial battle is won or lost, a
		/// sector's fight stores the key of its result; the server is told, with the fight's
		/// record, and its answer fills CombatComplete.
		/// </summary>
		public static void complete(bool win)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int[] looted = CombatState.instance.CombatResources.LootedByAttacker;

			MeritTemplate.combatComplete(win);
			Dictionary<string, float> awards = new Dictionary<string, float>();
			float merit = MeritTemplate.awardAttackMerit(player, CombatState.TargetCommandRank, win, awards);

			int xp = Mathf.Min(s_xp, BalanceSettings.calculateMaxBattlePoints(player.CommandRank, UserSerialization.ELocation.Home, CombatState.Type == CombatState.EType.Arena));
			// Bots have no rating to play for.
			int rating = CombatState.Bot ? player.Rating : Settings.calcAttackerRating(player.Rating, CombatState.TargetRating, win);
			int defenderRating = CombatState.Bot ? CombatState.TargetRating : Settings.calcDefenderRating(player.Rating, CombatState.TargetRating, !win);
			int[] lost = new int[Player.RESOURCE_INFLUENCE];
			for (int i = 0; i < lost.Length; ++i)
			{
				lost[i] = looted[i];
				player.updateResources(i, looted[i], Player.EUpdateResourcesContext.Victory);
			}
			player.Tier.Points += xp;
			foreach (string power in CombatState.instance.PowersUsed)
			{
				player.PowersData.usePower(power);
			}
			int ratingDelta = rating - player.Rating;
			player.Rating = rating;

			// The invasion as the defender reads it.
			Dictionary<string, object> invasion = new Dictionary<string, object>
			{
				{ "t", Mathf.RoundToInt(Time.time - s_startTime) },
				{ "drt", defenderRating - CombatState.TargetRating },
				{ "rs", win },
				{ "lr", lost },
				{ "k", string.Join(",", s_killed.ToArray()) },
				{ "w", WallManager.Instance.serializeDestroyedWalls() },
				{ "m", MeritTemplate.serializeDefense() },
				{ "cr", player.CommandRank },
				{ "rt", rating },
			};
			if (player.Alliance != null)
			{
				invasion["aai"] = player.Alliance;
			}
			Dictionary<string, object> result = new Dictionary<string, object>
			{
				{ "uid", CombatState.TargetUserId },
				{ "w", win },
				{ "xp", xp },
				{ "rt", ratingDelta },
				{ "m", awards },
				{ "mt", (int)merit },
				{ "lr", lost },
				{ "pw", CombatState.instance.PowersUsed },
				{ "inv", invasion },
			};
			// Sent once the fight's end has run its course, when the record holds its last event.
			Engine.ProcessManager.instance.addCallback(0f, (object data) => send(result, win, player));
		}

		// The result and the fight's record go to the server, whose answer fills CombatComplete;
		// then the tutorial's or the sector's progress.
		private static void send(Dictionary<string, object> result, bool win, Player player)
		{
			result["replay"] = CombatState.Replay.save();
			rpc.Combat.complete(result, player.resources(), player.Tier.Points).onSuccess = (object data) =>
			{
				Dictionary<string, object> reply = (Dictionary<string, object>)data;
				CombatComplete.Win = SettingsReader.getPossibleBool(reply, "w");
				CombatComplete.Xp = SettingsReader.getPossibleInt(reply, "xp");
				CombatComplete.AdditionalBattlePoints = SettingsReader.getPossibleInt(reply, "abp");
				CombatComplete.Rating = SettingsReader.getPossibleInt(reply, "rt");
				CombatComplete.Merit = new Dictionary<string, float>();
				foreach (KeyValuePair<string, object> award in (Dictionary<string, object>)reply["m"])
				{
					CombatComplete.Merit[award.Key] = System.Convert.ToSingle(award.Value);
				}
				CombatComplete.Complete = true;
				player.combatEnded();
			};

			// After the call, so that what the tutorial tells the server follows the result.
			if (CombatState.TutorialTarget != null)
			{
				if (win)
				{
					Tutorial.win(CombatState.TargetUserId, CombatState.Bot, CombatState.TutorialTarget);
				}
				else
				{
					Tutorial.lose(CombatState.TutorialTarget);
				}
			}
			storeSectorResult(win);
		}

		// The sector's state moves to the key of the result (its fields kept), which the sector
		// follows once the map is back.
		private static void storeSectorResult(bool win)
		{
			if (CombatState.SectorResults == null)
			{
				return;
			}
			metaMap.MetaData meta = metaMap.MetaData.getMetaData(UserSerialization.ELocation.Home);
			string state = meta.getSectorState(CombatState.MetaSectorId);
			int fields = state.IndexOf(',');
			meta.setSectorState(CombatState.MetaSectorId, CombatState.SectorResults[win ? 0 : 1] + (fields < 0 ? "" : state.Substring(fields)));
			CombatState.SectorResults = null;
		}
	}
}
