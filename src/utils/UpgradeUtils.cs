/*
 * Builds the failure and suggestion messages shown for one command-rank factor in the rank-up
 * window, and records a matching rating entry. GenerateSuggestionsAndFailures finds the first
 * rating score whose count or upgrade threshold the player's deltas reach. It then chooses build
 * or upgrade wording by asking the private helpers three things: whether any factor template can
 * be built, which prerequisites can be upgraded or built, and whether the home player already owns
 * or is constructing them. The helpers resolve each template to the root of its upgrade chain
 * before checking rank, caps or purchase requirements. The message builders turn a name or
 * localization key into text through Localizer, filling in placeholder variables.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using combat;
using settings;
using world;

namespace utils
{
	public class UpgradeUtils
	{
		/* Create a list of various failure/success messages to be displayed in the rankup window related to this upgrade
		 * commandRank		Command rank for the player
		 * factor			Build factor for which we are creating object messages
		 * data				The list of messages to modify
		 * numDelta			The number of XXX locale keyed objects we have for the player
		 * upgradeDelta		How far along the player is upgrading the XXX locale keyed objects
		 * percent			The relative weighted percentage this factor is of the whole rank score
		 */
		public static void GenerateSuggestionsAndFailures(CommandRankSettings commandRank, CommandRankSettings.Factor factor, ref RankRatingData data, int numDelta, int upgradeDelta, float percent)
		{
			// Used only for counting possible upgrades; each helper fetches the home player
			// itself.
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);

			// Number of upgrades the player could start across the factor's templates. Zero sends
			// the upgrade branch to build-style advice and triggers the locale remap below.
			int upgradeCount = Engine.ObjectManager.instance.countPossibleUpgrades(factor.Templates, player);

			// Scores are checked in order, and only the first one that matches produces a message
			// and a Result entry, because of the break at the end.
			foreach (CommandRankSettings.RatingScore score in commandRank.RatingScores)
			{
				bool fail = false;
				bool fail2 = false;
				bool validFail = false;
				bool validFail2 = false;

				// Int32.MaxValue marks a threshold as unused. The count test is tried before the
				// upgrade test, so a score whose two thresholds are both met is handled as a count
				// match. For example, numDelta -2 against NumDelta 0 matches here.
				if (score.NumDelta != Int32.MaxValue && numDelta <= score.NumDelta)
				{
					validFail = true;
					fail = score.Fail;
				}
				else if (score.UpgradeDelta != Int32.MaxValue && upgradeDelta <= score.UpgradeDelta)
				{
					validFail2 = true;
					fail2 = score.Fail;
				}

				if (validFail || validFail2)
				{
					// One new score per matched rating. It keys the message added below, and is
					// filled in and appended to Result after the branches.
					CommandRankSettings.RatingScore ratingScore = new CommandRankSettings.RatingScore();
					// Suggest upgrade one building instead.
					if (validFail)
					{
						// If we can build any of the buildings related to this locale key...
						if (UpgradeUtils.CanBuildAny(factor.Templates))
						{
							if (fail)
							{
								data.Failures.Add(ratingScore, UpgradeUtils.CreateLocalizedClientFail(1, factor.Locale, false));
							}
							else
							{
								data.Suggestions.Add(ratingScore, UpgradeUtils.CreateLocalizedClientHint(factor.Locale, false));
							}
						}
						else
						{
							// Otherwise, let's determine what is missing and verify that the player already has or is building the missing building...
							List<string> requirements = UpgradeUtils.GetUpgradeableRequirements(factor.Templates);
							// If there's no missing requirements, default the requirements to the base requirements of all the locale keyed objects...
							if (requirements.Count == 0)
							{
								requirements = UpgradeUtils.GetPossibleRequirements(factor.Templates);
							}

							// Suggest or fail
							if (requirements.Count > 0)
							{
								// Only the first requirement is reported. Both helpers keep the
								// order of factor.Templates, so the earliest template's
								// prerequisite is the one named.
								string requiredTemplateId = requirements[0];
								// The message names the root of the prerequisite's upgrade chain,
								// not the exact level required.
								string topTemplateId = UpgradeMatrix.getRoot(requiredTemplateId);
								ObjectTemplate upgradeToBuild = ObjectTemplate.getTemplate(topTemplateId);
								// A prerequisite still under construction counts as not owned.
								// That selects the missing-building failure and the build-worded
								// hint.
								bool playerHasTemplate = UpgradeUtils.HasTemplateBuild(requiredTemplateId) && !UpgradeUtils.IsCurrentlyBuilding(requiredTemplateId);
								if (fail)
								{
									if (!playerHasTemplate)
									{
										data.Failures.Add(ratingScore, UpgradeUtils.CreateOneBuildingClientFail(upgradeToBuild.Name));
									}
									else
									{
										data.Failures.Add(ratingScore, UpgradeUtils.CreateClientFail(1, upgradeToBuild.Name, true));
									}
								}
								else
								{
									// playerHasTemplate is passed as the upgrade flag. The hint
									// therefore uses coreRating5a when the prerequisite already
									// stands and coreRating4a otherwise.
									data.Suggestions.Add(ratingScore, UpgradeUtils.CreateClientHint(upgradeToBuild.Name, playerHasTemplate, true));
								}
							}
						}
					}
					// Suggest upgrading the next level of a locale keyed building
					else if (upgradeCount == 0)
					{
						// Reached from the upgrade threshold when no upgrade is possible, so it
						// gives the same build advice as the count branch.
						if (UpgradeUtils.CanBuildAny(factor.Templates))
						{
							if (fail2)
							{
								data.Failures.Add(ratingScore, UpgradeUtils.CreateLocalizedClientFail(1, factor.Locale, false));
							}
							else
							{
								data.Suggestions.Add(ratingScore, UpgradeUtils.CreateLocalizedClientHint(factor.Locale, false));
							}
						}
						else
						{
							List<string> requirements = UpgradeUtils.GetUpgradeableRequirements(factor.Templates);
							if (requirements.Count == 0)
							{
								requirements = UpgradeUtils.GetPossibleRequirements(factor.Templates);
							}
							if (requirements.Count > 0)
							{
								string topTemplateId = UpgradeMatrix.getRoot(requirements[0]);
								ObjectTemplate toBuild = ObjectTemplate.getTemplate(topTemplateId);
								// Unlike the count branch, construction in progress is not
								// excluded here. Failures here always use the plain build/upgrade
								// wording, never the missing-building text.
								bool has = UpgradeUtils.HasTemplateBuild(requirements[0]);
								if (fail2)
								{
									data.Failures.Add(ratingScore, UpgradeUtils.CreateClientFail(1, toBuild.Name, has));
								}
								else
								{
									data.Suggestions.Add(ratingScore, UpgradeUtils.CreateClientHint(toBuild.Name, has, true));
								}
							}
						}
					}
					// Fail the player for failing to upgrade enough
					else if (fail2)
					{
						// Upgrades are possible but too few were made, so the deficit becomes the
						// message amount. For example, upgradeDelta -3 shows as 3 with the plural
						// upgrades key. A non-failing upgrade match with upgrades available adds
						// no message but still gets a Result entry.
						data.Failures.Add(ratingScore, UpgradeUtils.CreateLocalizedClientFail(upgradeDelta, factor.Locale, true));
						validFail = false;
					}

					ratingScore.ClientPercent = percent;
					ratingScore.Fail = score.Fail;
					// With nothing upgradeable, upgrade-worded locales are swapped for their build
					// counterparts. Per CreateClientHint, coreRating5 is the upgrade hint and
					// coreRating4 the build hint.
					if (upgradeCount == 0)
					{
						// Command building locale key
						if (score.Locale.Equals("notices:coreRating5"))
						{
							ratingScore.Locale = "notices:coreRating4";
						}
						// Patriot building locale key
						else if (score.Locale.Equals("notices:coreRating7"))
						{
							ratingScore.Locale = "notices:coreRating6";
						}
						else
						{
							ratingScore.Locale = score.Locale;
						}
					}
					else
					{
						ratingScore.Locale = score.Locale;
					}
					ratingScore.NumDelta = score.NumDelta;
					ratingScore.UpgradeDelta = score.UpgradeDelta;
					// Amount shown in the window: the raw numDelta for a count match, 1 when the
					// advice fell back to building, otherwise upgradeDelta.
					if (validFail)
					{
						ratingScore.ClientFailAmount = numDelta;
					}
					else if (upgradeCount == 0)
					{
						ratingScore.ClientFailAmount = 1;
					}
					else
					{
						ratingScore.ClientFailAmount = upgradeDelta;
					}

					data.Result.Add(ratingScore);
					break;
				}
			}
		}

		public static bool IsCurrentlyBuilding(string templateId)
		{
			// Unknown template ids return false without consulting the object manager.
			if (ObjectTemplate.Templates.ContainsKey(templateId))
			{
				return ObjectManager.instance.isBuilding(templateId);
			}
			return false;
		}

		/// <summary>
		/// Returns true at the first template that passes CanBuildTemplate; an empty array gives
		/// false.
		/// </summary>
		private static bool CanBuildAny(string[] allIds)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			foreach (string templateId in allIds)
			{
				if (UpgradeUtils.CanBuildTemplate(player, templateId))
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Collects the prerequisites of templates the player cannot build, keeping only those the
		/// player can build or is already building. Duplicates are dropped and template order is
		/// kept.
		/// </summary>
		private static List<string> GetPossibleRequirements(string[] allIds)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			List<string> list = new List<string>();
			foreach (string templateId in allIds)
			{
				if (!UpgradeUtils.CanBuildTemplate(player, templateId))
				{
					string requirement = UpgradeUtils.GetRequirement(templateId);
					if (!string.IsNullOrEmpty(requirement) && (UpgradeUtils.CanBuildTemplate(player, requirement) || UpgradeUtils.IsCurrentlyBuilding(requirement)) && list.IndexOf(requirement) < 0)
					{
						list.Add(requirement);
					}
				}
			}
			return list;
		}
		/// <summary>
		/// Collects the prerequisite of every template when that prerequisite is owned, upgradeable
		/// now and not under construction, without duplicates. GenerateSuggestionsAndFailures tries
		/// this list before GetPossibleRequirements.
		/// </summary>
		private static List<string> GetUpgradeableRequirements(string[] allIds)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			List<string> list = new List<string>();
			foreach (string text in allIds)
			{
				string requirement = UpgradeUtils.GetRequirement(text);
				if (!string.IsNullOrEmpty(requirement) && UpgradeUtils.CanUpgradeTemplate(player, requirement) && !UpgradeUtils.IsCurrentlyBuilding(requirement) && list.IndexOf(requirement) < 0)
				{
					list.Add(requirement);
				}
			}
			return list;
		}
		/// <summary>
		/// Resolves to the root of the upgrade chain before asking for the purchase requirement.
		/// The result may be null or empty, which both callers skip.
		/// </summary>
		private static string GetRequirement(string templateId)
		{
			string topID = UpgradeMatrix.getRoot(templateId);
			ObjectTemplate mTAvailable = ObjectTemplate.getTemplate(topID);
			return CapTemplate.getRequirementForPurchase(mTAvailable);
		}

		/// <summary>
		/// Checks the root template in three steps: command ship templates are never reported as
		/// buildable, then the required command rank is checked, then the cap check decides.
		/// </summary>
		public static bool CanBuildTemplate(Player player, string templateId)
		{
			string topID = UpgradeMatrix.getRoot(templateId);
			ObjectTemplate mTAvailable = ObjectTemplate.getTemplate(topID);
			if (mTAvailable is CommandShipObjectTemplate)
			{
				return false;
			}
			bool flag = player.CommandRank < mTAvailable.RequiredCommandRank;
			if (flag)
			{
				return false;
			}
			bool flag2 = CapTemplate.isCapInvalid(player, mTAvailable);
			return !flag2;
		}

		/// <summary>
		/// Command ship templates need only the rank. Other templates need canUpgrade to return
		/// Success and at least one built instance.
		/// </summary>
		private static bool CanUpgradeTemplate(Player player, string templateId)
		{
			if (ObjectTemplate.Templates.ContainsKey(templateId))
			{
				ObjectTemplate template = ObjectTemplate.getTemplate(templateId);
				if (template is CommandShipObjectTemplate)
				{
					return player.CommandRank >= template.RequiredCommandRank;
				}
				return template.canUpgrade(player) == world.Player.EBuyResult.Success && UpgradeUtils.HasTemplateBuild(templateId);
			}
			return false;
		}

		public static bool HasTemplateBuild(string templateId)
		{
			return Engine.ObjectManager.instance.count(templateId, true, true, false) > 0;
		}

		// ------------------------------------------------------------------
		// Messages
		private static string CreateLocalizedClientFail(int delta, string factor, bool upgrade)
		{
			return CreateClientFail(delta, Localizer.lookup(factor, null), upgrade);
		}
		private static string CreateClientFail(int delta, string name, bool upgrade)
		{
			// The sign is dropped before choosing the key. So -1, 0 and 1 use the singular key,
			// while -4 or 4 use the plural one with amount 4.
			delta = Mathf.Abs(delta);
			Dictionary<string, string> variables = new Dictionary<string, string>
            {
                {
                    "amount",
                    delta.ToString()
                },

                {
                    "factor",
                    name
                }
            };
			string locale;
			if (delta > 1)
			{
				locale = (upgrade ? "notices:rankRatingFactorUpgradesFail" : "notices:rankRatingFactorBuildingsFail");
			}
			else
			{
				locale = (upgrade ? "notices:rankRatingFactorUpgradeFail" : "notices:rankRatingFactorBuildingFail");
			}
			return Localizer.lookup(locale, variables);
		}
		private static string CreateOneBuildingClientFail(string name)
		{
			Dictionary<string, string> variables = new Dictionary<string, string>
            {			    
                {
                    "value",
                    name
                }
            };
			return Localizer.lookup("notices:rankRatingFactorBuildingMissingFail", variables);
		}
		private static string CreateLocalizedClientHint(string factor, bool upgrade)
		{
			// Resolves the factor locale to its display name, and leaves singular false so the
			// "value" placeholder and the non-"a" keys are used.
			return UpgradeUtils.CreateClientHint(Localizer.lookup(factor, null), upgrade);
		}
		private static string CreateClientHint(string name, bool upgrade, bool singular = false)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			if (singular)
				dictionary.Add("singularnoun", name);
			else
				dictionary.Add("value", name);

			// upgrade selects the coreRating5 family over coreRating4, and singular selects the
			// "a" variant, matching the placeholder chosen above.
			string locale = upgrade ? (singular ? "notices:coreRating5a" : "notices:coreRating5") : (singular ? "notices:coreRating4a" : "notices:coreRating4");
			return Localizer.lookup(locale, dictionary);
		}
	}
}
