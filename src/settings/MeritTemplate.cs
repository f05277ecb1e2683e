/*
 * Loads merit goal templates from settings, tracks which goals a combat fulfils, and turns the
 * results into merit amounts and reward records. Init fills the static DefenseTemplates and
 * AttackTemplates lists. InitForCombat wraps them in RuntimeTemplate objects that hold per-combat
 * tallies, so it must run after Init and before any combat event. During combat, shoot,
 * mechKilled, concurrentDamage and unitCreated test defense goals and append SuccessfulDefense
 * records, and combatComplete tests the end-of-battle goals. Defense successes leave as an Id
 * bitmask that getDefenseTemplates can decode, attack successes are summed by awardAttackMerit,
 * and timed attack goals keep state in m_attackingState, which save and load carry between
 * sessions.
 */
namespace settings
{
    using Engine;
    using System;
    using System.Collections.Generic;
    using units;
    using UnityEngine;
    using utils;
    using world;

    /// <summary>
    /// Each instance is one merit goal read from the settings "merit" block; the static members
    /// hold the loaded lists and the state of the current combat.
    /// </summary>
    public class MeritTemplate : SettingsReader
    {
        /// <summary>
        /// One entry per reward event, so a template can appear several times (once per source, or
        /// once per kill when Multiple is set); InitForCombat replaces it with an empty list.
        /// </summary>
        private static List<MeritTemplate.SuccessfulDefense> SuccessfulDefenses;
        /// <summary>
        /// Keys of the dictionaries built by serializeDefensiveRewards, which writes the same
        /// letters as literals.
        /// </summary>
        public const string DEFENSE_REWARD_ATTACKERID = "i";
        public const string DEFENSE_REWARD_BOOST = "b";
        public const string DEFENSE_REWARD_COMMAND_RANK = "l";
        public const string DEFENSE_REWARD_SOURCEID = "s";
        public const string DEFENSE_REWARD_TEMPLATEID = "t";
        public const string DEFENSE_REWARD_TIME = "c";
        public static List<MeritTemplate> DefenseTemplates;
        /// <summary>
        /// Unit ids whose root, from UpgradeMatrix.getRoot, may trigger the goal; null lets any id
        /// match in sourceMatch.
        /// </summary>
        public string[] Source;
        /// <summary>
        /// Object types that must all be gone for checkDestroyed to pass.
        /// </summary>
        public string[] AllDestroyed;
        /// <summary>
        /// Object types of which none may remain for checkNone to pass.
        /// </summary>
        public string[] None;
        /// <summary>
        /// Object types that checkHave needs at least Count of each.
        /// </summary>
        public string[] Have;
        public string Locale;
        public string Desc;
        /// <summary>
        /// Base merit; calcReward scales it by the opposing command rank.
        /// </summary>
        public float Reward;
        /// <summary>
        /// Extra fraction of Reward added per command rank above 1; zero turns off rank scaling.
        /// </summary>
        public float AttackerLevelMultiplier;
        /// <summary>
        /// Non-zero makes this a damage-percent attack goal: InitForCombat leaves it out of
        /// RuntimeAttackTemplates and awardAttackMerit compares it with CombatState.DamagePercent.
        /// </summary>
        public float Percent;
        /// <summary>
        /// Used as a bit position in serializeDefense and getDefenseTemplates, which is why
        /// loadTemplates reports duplicate and zero Ids.
        /// </summary>
        public int Id;
        /// <summary>
        /// Serves as the tally needed in success() and success(int), and also as the minimum per
        /// type in checkHave.
        /// </summary>
        public int Count;
        public long Timestamp;
        /// <summary>
        /// Non-zero makes an attack goal time-gated through m_attackingState; compared with
        /// differences of TimeUtils.getServerTime values.
        /// </summary>
        public long Timeout;
        /// <summary>
        /// On defense goals, true means the goal is checked by successfulDefense on a lost combat;
        /// false with a Have list is checked in combatComplete whatever the result. Percent goals
        /// must have it equal to the combat result.
        /// </summary>
        public bool Success;
        public bool Create;
        public bool Kill;
        /// <summary>
        /// Marks a goal counted by concurrentDamage calls and reset by clearConcurrentDamage.
        /// </summary>
        public bool ConcurrentDamage;
        /// <summary>
        /// When set, targetMatch accepts only targets whose AI is disabled.
        /// </summary>
        public bool Disabled;
        /// <summary>
        /// Lets a Kill goal keep awarding on each kill after it first succeeds.
        /// </summary>
        public bool Multiple;
        public bool Shoot;
        /// <summary>
        /// Global goals keep one Tally for the whole combat; others keep a tally per source id in
        /// Tallies.
        /// </summary>
        public bool Global;
        private const string DEFENSIVE_STATE = "ds";
        /// <summary>
        /// Saved under "ds" by save and replaced by load; Init starts it empty.
        /// </summary>
        private static Dictionary<string, object> m_defensiveState;
        private const string ATTACKING_STATE = "as";
        /// <summary>
        /// Maps an attack template Id, as a string, to "flag,startTime"; flag "0" means the timer
        /// is running and "1" means the goal was awarded.
        /// </summary>
        private static Dictionary<string, object> m_attackingState;
        public static List<MeritTemplate> AttackTemplates;
        /// <summary>
        /// Built by InitForCombat, one wrapper per defense template, in the same order as
        /// DefenseTemplates.
        /// </summary>
        public static List<MeritTemplate.RuntimeTemplate> RuntimeDefenseTemplates;
        /// <summary>
        /// Holds only attack templates with Percent zero; percent goals are read straight from
        /// AttackTemplates.
        /// </summary>
        public static List<MeritTemplate.RuntimeTemplate> RuntimeAttackTemplates;

        /// <summary>
        /// Does nothing when the config lacks "merit", leaving the template lists as they were.
        /// Otherwise "defense" and "attack" must both be present, or the lookups throw.
        /// </summary>
        public static void Init(Dictionary<string, object> settingsConfig)
        {
            if (settingsConfig.ContainsKey("merit"))
            {
                m_defensiveState = new Dictionary<string, object>();
                m_attackingState = new Dictionary<string, object>();
                Dictionary<string, object> dictionaryConfig = (Dictionary<string, object>)settingsConfig["merit"];
                List<object> defenseList = (List<object>)dictionaryConfig["defense"];
                loadTemplates(defenseList, ref DefenseTemplates);
                List<object> attackList = (List<object>)dictionaryConfig["attack"];
                loadTemplates(attackList, ref AttackTemplates);
            }
        }

        /// <summary>
        /// Replaces templateList with a new list built from the config entries in order, reading
        /// every field with the getPossible helpers.
        /// </summary>
        private static void loadTemplates(List<object> objList, ref List<MeritTemplate> templateList)
        {
            templateList = new List<MeritTemplate>(objList.Count);
            foreach (object obj in objList)
            {
                Dictionary<string, object> dictionary = (Dictionary<string, object>)obj;
                MeritTemplate meritTemplate = new MeritTemplate();
                meritTemplate.Id = getPossibleInt(dictionary, "Id");
                meritTemplate.Reward = getPossibleFloat(dictionary, "Reward");
                meritTemplate.AttackerLevelMultiplier = getPossibleFloat(dictionary, "AttackerLevelMultiplier");
                meritTemplate.Percent = getPossibleFloat(dictionary, "Percent");
                meritTemplate.Locale = getPossibleString(dictionary, "Locale");
                meritTemplate.Desc = getPossibleString(dictionary, "Desc");
                meritTemplate.Source = getPossibleStringArray(dictionary, "Source");
                meritTemplate.AllDestroyed = getPossibleStringArray(dictionary, "AllDestroyed");
                meritTemplate.None = getPossibleStringArray(dictionary, "None");
                meritTemplate.Have = getPossibleStringArray(dictionary, "Have");
                meritTemplate.Count = getPossibleInt(dictionary, "Count");
                meritTemplate.Timeout = (long)getPossibleInt(dictionary, "Timeout");
                meritTemplate.Success = getPossibleBool(dictionary, "Success");
                meritTemplate.Create = getPossibleBool(dictionary, "Create");
                meritTemplate.Kill = getPossibleBool(dictionary, "Kill");
                meritTemplate.ConcurrentDamage = getPossibleBool(dictionary, "ConcurrentDamage");
                meritTemplate.Disabled = getPossibleBool(dictionary, "Disabled");
                meritTemplate.Multiple = getPossibleBool(dictionary, "Multiple");
                meritTemplate.Shoot = getPossibleBool(dictionary, "Shoot");
                meritTemplate.Global = getPossibleBool(dictionary, "Global");
                // Each new template is compared only with those already added, so Logger.Crash
                // fires when an earlier template has Id 0 or the new one repeats an Id.
                foreach (MeritTemplate meritTemplate2 in templateList)
                {
                    if (meritTemplate2.Id == 0 || meritTemplate2.Id == meritTemplate.Id)
                    {
                        Logger.Crash("duplicate or zero merit Id in merit json: " + meritTemplate.Id);
                    }
                }
                // Locale and Desc are looked up after the check and hold localized text from here
                // on, which is what awardAttackMerit uses as award labels.
                meritTemplate.Locale = Localizer.lookup(meritTemplate.Locale, (Dictionary<string, string>)null);
                meritTemplate.Desc = Localizer.lookup(meritTemplate.Desc, (Dictionary<string, string>)null);
                templateList.Add(meritTemplate);
            }
        }

        /// <summary>
        /// Needs Init to have loaded both lists; a fresh call discards all tallies, Success flags
        /// and recorded defenses from the previous combat.
        /// </summary>
        public static void InitForCombat()
        {
            RuntimeDefenseTemplates = new List<RuntimeTemplate>(DefenseTemplates.Count);
            foreach (MeritTemplate meritTemplate in DefenseTemplates)
            {
                RuntimeDefenseTemplates.Add(new RuntimeTemplate(meritTemplate));
            }
            SuccessfulDefenses = new List<SuccessfulDefense>();
            RuntimeAttackTemplates = new List<RuntimeTemplate>(AttackTemplates.Count);
            foreach (MeritTemplate meritTemplate2 in AttackTemplates)
            {
                if (meritTemplate2.Percent == 0f)
                {
                    RuntimeAttackTemplates.Add(new RuntimeTemplate(meritTemplate2));
                }
            }
        }

        /// <summary>
        /// The Have pass runs before the result is known, so these goals can be met in a won or a
        /// lost combat. Each runtime goal is recorded at most once here, because its Success flag
        /// is set.
        /// </summary>
        public static void combatComplete(bool win)
        {
            foreach (RuntimeTemplate item in RuntimeDefenseTemplates)
            {
                if (!item.Success && !item.Template.Success && item.Template.Have != null && item.checkHave())
                {
                    item.Success = true;
                    SuccessfulDefense successfulDefense = new SuccessfulDefense();
                    successfulDefense.TemplateId = item.Template.Id;
                    SuccessfulDefenses.Add(successfulDefense);
                }
            }
            // A win evaluates attack goals; anything else evaluates defense goals that need
            // Template.Success.
            if (win)
            {
                successfulAttack();
            }
            else
            {
                successfulDefense();
            }
        }

        /// <summary>
        /// Adds a record for each defense goal not yet met whose AllDestroyed and None conditions
        /// hold at the end of the combat.
        /// </summary>
        private static void successfulDefense()
        {
            foreach (RuntimeTemplate item in RuntimeDefenseTemplates)
            {
                if (!item.Success && item.Template.Success && item.checkDestroyed() && item.checkNone())
                {
                    item.Success = true;
                    SuccessfulDefense successfulDefense = new SuccessfulDefense();
                    successfulDefense.TemplateId = item.Template.Id;
                    SuccessfulDefenses.Add(successfulDefense);
                }
            }
        }

        /// <summary>
        /// Goals without Timeout succeed at once. A timed goal needs two qualifying wins: the first
        /// stores "0,now", a later one succeeds once the elapsed time reaches Timeout and marks the
        /// flag "1". For example, Timeout 3600 and a first win at 1000 stores "0,1000"; a win at
        /// 5000 has 4000 elapsed and succeeds, storing "1,1000".
        /// </summary>
        private static void successfulAttack()
        {
            long serverTime = TimeUtils.getServerTime();
            foreach (RuntimeTemplate item in RuntimeAttackTemplates)
            {
                if (!item.Success && item.Template.Success && item.checkDestroyed() && item.checkNone())
                {
                    if (item.Template.Timeout != 0L)
                    {
                        string text = item.Template.Id.ToString();
                        if (m_attackingState.ContainsKey(text))
                        {
                            string text2 = (string)m_attackingState[text];
                            string[] array = text2.Split(SettingsReader.CommaDelimiter);
                            // A "1" entry is left alone, so a goal already awarded in its window
                            // cannot succeed again until load removes the entry.
                            if (array[0] == "0")
                            {
                                long num = long.Parse(array[1]);
                                long num2 = serverTime - num;
                                long timeout = item.Template.Timeout;
                                if (num2 >= timeout)
                                {
                                    item.Success = true;
                                    m_attackingState[text] = "1," + array[1];
                                }
                            }
                        }
                        else
                        {
                            m_attackingState[text] = "0," + serverTime;
                        }
                    }
                    else
                    {
                        item.Success = true;
                    }
                }
            }
        }

        /// <summary>
        /// For a non-Global goal, done and success(sourceId) track each source separately, so every
        /// source can produce one record. A Global goal produces one record for the whole combat.
        /// </summary>
        public static void shoot(string attackerId, int sourceId)
        {
            foreach (RuntimeTemplate item in RuntimeDefenseTemplates)
            {
                if (item.Template.Shoot && !item.done(sourceId) && item.sourceMatch(attackerId) && item.success(sourceId))
                {
                    SuccessfulDefense successfulDefense = new SuccessfulDefense();
                    successfulDefense.TemplateId = item.Template.Id;
                    successfulDefense.SourceId = ObjectManager.instance.getGameId(sourceId);
                    SuccessfulDefenses.Add(successfulDefense);
                }
            }
        }

        /// <summary>
        /// The success() call counts every qualifying kill. With Count 3, the first two kills
        /// record nothing and the third records one. With Multiple, every later kill records
        /// another, because Tally stays at or above Count.
        /// </summary>
        public static void mechKilled(string attackerId, PlayerControlledAI targetAI, int sourceId)
        {
            foreach (RuntimeTemplate item in RuntimeDefenseTemplates)
            {
                if (item.Template.Kill)
                {
                    if (!item.Success || item.Template.Multiple)
                    {
                        if (item.sourceMatch(attackerId) && item.targetMatch(targetAI) && item.success())
                        {
                            SuccessfulDefense successfulDefense = new SuccessfulDefense();
                            successfulDefense.TemplateId = item.Template.Id;
                            successfulDefense.SourceId = ObjectManager.instance.getGameId(sourceId);
                            SuccessfulDefenses.Add(successfulDefense);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only unfinished goals are reset, so Tally counts concurrentDamage calls made since the
        /// last clear.
        /// </summary>
        public static void clearConcurrentDamage()
        {
            foreach (RuntimeTemplate item in RuntimeDefenseTemplates)
            {
                if (!item.Success && item.Template.ConcurrentDamage)
                {
                    item.Tally = 0;
                }
            }
        }

        /// <summary>
        /// Records a reward once the calls since the last clearConcurrentDamage reach Count.
        /// Setting Success then stops further records for the combat.
        /// </summary>
        public static void concurrentDamage(string attackerId, int sourceId)
        {
            foreach (RuntimeTemplate item in RuntimeDefenseTemplates)
            {
                if (!item.Success && item.Template.ConcurrentDamage && item.sourceMatch(attackerId) && item.success())
                {
                    SuccessfulDefense successfulDefense = new SuccessfulDefense();
                    successfulDefense.TemplateId = item.Template.Id;
                    successfulDefense.SourceId = ObjectManager.instance.getGameId(sourceId);
                    SuccessfulDefenses.Add(successfulDefense);
                }
            }
        }

        /// <summary>
        /// Needs both a Source list and a non-zero Count, so only goals tied to specific unit types
        /// and a creation count are tested.
        /// </summary>
        public static void unitCreated(string id, int sourceId)
        {
            foreach (RuntimeTemplate item in RuntimeDefenseTemplates)
            {
                if (item.Template.Create && !item.done(sourceId) && item.Template.Source != null && item.Template.Count != 0 && item.sourceMatch(id) && item.success(sourceId))
                {
                    SuccessfulDefense successfulDefense = new SuccessfulDefense();
                    successfulDefense.TemplateId = item.Template.Id;
                    successfulDefense.SourceId = ObjectManager.instance.getGameId(sourceId);
                    SuccessfulDefenses.Add(successfulDefense);
                }
            }
        }

        /// <summary>
        /// Packs succeeded defense goals into an int, one bit per Id modulo 32. For example, Ids 2
        /// and 5 give 4 | 32 = 36. The value is returned boxed.
        /// </summary>
        public static object serializeDefense()
        {
            int num = 0;
            foreach (RuntimeTemplate item in RuntimeDefenseTemplates)
            {
                if (item.Success)
                {
                    num |= 1 << (item.Template.Id & 31);
                }
            }
            return num;
        }

        public static bool anyDefensiveRewards()
        {
            return SuccessfulDefenses.Count > 0;
        }

        /// <summary>
        /// Builds one dictionary per recorded defense. All entries share one timestamp and command
        /// rank. The multiplier comes from the Away meta data and is written under "b" only when it
        /// is neither 0 nor 1.
        /// </summary>
        public static object serializeDefensiveRewards()
        {
            Player player = world.Player.getPlayer(UserSerialization.ELocation.Home);
            metaMap.MetaData metaData = metaMap.MetaData.getMetaData(UserSerialization.ELocation.Away);
            long serverTime = TimeUtils.getServerTime();
            float influenceMultiplier = metaData.getInfluenceMultiplier(MetaMap.OperationInfluence.Defense);
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            foreach (SuccessfulDefense successfulDefense in SuccessfulDefenses)
            {
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                dictionary.Add("i", net.CYTATEC.instance.getUserId());
                dictionary.Add("t", successfulDefense.TemplateId);
                dictionary.Add("s", successfulDefense.SourceId);
                dictionary.Add("c", serverTime);
                dictionary.Add("l", player.CommandRank);
                if (influenceMultiplier != 0f && influenceMultiplier != 1f)
                {
                    dictionary["b"] = influenceMultiplier;
                }
                list.Add(dictionary);
            }
            return list;
        }

        /// <summary>
        /// Linear search of DefenseTemplates; returns null when no template has the Id.
        /// </summary>
        public static MeritTemplate getDefenseTemplate(int id)
        {
            foreach (MeritTemplate meritTemplate in DefenseTemplates)
            {
                if (meritTemplate.Id == id)
                {
                    return meritTemplate;
                }
            }
            return null;
        }

        /// <summary>
        /// Computes Reward * (1 + (rank - 1) * AttackerLevelMultiplier). For example, Reward 10,
        /// multiplier 0.1 and rank 5 give 10 + 0.4 * 10 = 14. Mathf.RoundToInt rounds halves to the
        /// even integer, so 12.5 gives 12.
        /// </summary>
        public int calcReward(int attackerCommandRank)
        {
            float reward = Reward;
            if (AttackerLevelMultiplier != 0f)
            {
                float rankMultiplier = (attackerCommandRank - 1) * AttackerLevelMultiplier;
                reward += rankMultiplier * Reward;
            }
            return Mathf.RoundToInt(reward);
        }

        /// <summary>
        /// Replaces both state dictionaries with the saved ones, so "ds" and "as" must be present.
        /// It then drops timed entries whose Timeout has passed, so the next qualifying win starts
        /// a new window.
        /// </summary>
        public static void load(object data)
        {
            Dictionary<string, object> dictionary = (Dictionary<string, object>)data;
            m_defensiveState = (Dictionary<string, object>)dictionary["ds"];
            m_attackingState = (Dictionary<string, object>)dictionary["as"];
            long serverTime = TimeUtils.getServerTime();
            foreach (MeritTemplate meritTemplate in AttackTemplates)
            {
                if (meritTemplate.Timeout != 0L)
                {
                    string key = meritTemplate.Id.ToString();
                    if (m_attackingState.ContainsKey(key))
                    {
                        string text = (string)m_attackingState[key];
                        string[] array = text.Split(SettingsReader.CommaDelimiter);
                        long num = long.Parse(array[1]);
                        long num2 = serverTime - num;
                        if (num2 >= meritTemplate.Timeout)
                        {
                            m_attackingState.Remove(key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the live dictionaries themselves, not copies, under the same keys that load
        /// reads.
        /// </summary>
        public static object save(Player player)
        {
            return new Dictionary<string, object>
            {
                {
                    "ds",
                    m_defensiveState
                },
                {
                    "as",
                    m_attackingState
                }
            };
        }

        /// <summary>
        /// Returns the templates whose Id bit is set in "m". The ref multiplier is set to "b" times
        /// "pb".
        /// </summary>
        public static List<MeritTemplate> getDefenseTemplates(Dictionary<string, object> invasionData, ref float multiplier)
        {
            List<MeritTemplate> list = new List<MeritTemplate>();
            int meritBits = getPossibleInt(invasionData, "m");
            multiplier = getPossibleFloat(invasionData, "b");
            multiplier *= getPossibleFloat(invasionData, "pb");
            foreach (MeritTemplate meritTemplate in DefenseTemplates)
            {
                if ((meritBits & 1 << meritTemplate.Id) != 0)
                {
                    list.Add(meritTemplate);
                }
            }
            return list;
        }

        /// <summary>
        /// A missing or zero "cr" counts as rank 1, so calcReward never applies a negative rank
        /// term. A zero multiplier leaves the sum unscaled. For example, rewards 14 and 5 with
        /// multiplier 1.5 give 19 * 1.5 = 28.5, rounded up to 29.
        /// </summary>
        public static float getDefenseMerit(Dictionary<string, object> invasionData, ref float multiplier)
        {
            List<MeritTemplate> defenseTemplates = getDefenseTemplates(invasionData, ref multiplier);
            int commandRank = getPossibleInt(invasionData, "cr");
            if (commandRank == 0)
            {
                commandRank = 1;
            }
            float merit = 0f;
            foreach (MeritTemplate meritTemplate in defenseTemplates)
            {
                merit += meritTemplate.calcReward(commandRank);
            }
            if (multiplier != 0f)
            {
                merit *= multiplier;
            }
            return Mathf.Ceil(merit);
        }

        /// <summary>
        /// Passes each template selected by the "data" entry's bits to the callback; the multiplier
        /// it computes is discarded.
        /// </summary>
        public static void parse(object invasionData, OnNewReward onNewReward)
        {
            Dictionary<string, object> dictionary = (Dictionary<string, object>)invasionData;
            float multiplier = 0f;
            List<MeritTemplate> defenseTemplates = getDefenseTemplates((Dictionary<string, object>)dictionary["data"], ref multiplier);
            foreach (MeritTemplate obj in defenseTemplates)
            {
                onNewReward(obj);
            }
        }

        /// <summary>
        /// The merit is already rounded up by getDefenseMerit, so the int cast drops nothing.
        /// Nothing goes pending when the merit is zero.
        /// </summary>
        public static void awardDefenseMerit(Dictionary<string, object> invasionData, int transactionId, Player player)
        {
            player.Rewards.addFromInvasion(invasionData);
            float multiplier = 0f;
            float defenseMerit = getDefenseMerit(invasionData, ref multiplier);
            if (defenseMerit > 0f)
            {
                player.Transactions.addPending(transactionId, (int)defenseMerit);
            }
        }

        /// <summary>
        /// Adds up merit from met runtime attack goals, at most one damage-percent goal, credit
        /// dock rewards and a threat win. It then applies the Home influence multiplier and credits
        /// the rounded-up total as Merit. When awards is not null it also gets one entry per source
        /// of merit, keyed by localized label, so two goals with the same Locale share one entry.
        /// </summary>
        public static float awardAttackMerit(Player player, int defenderCommandRank, bool win, Dictionary<string, float> awards)
        {
            float merit = 0f;
            foreach (RuntimeTemplate item in RuntimeAttackTemplates)
            {
                if (item.Success)
                {
                    float goalReward = item.Template.calcReward(defenderCommandRank);
                    merit += goalReward;
                    if (awards != null)
                    {
                        awards[item.Template.Locale] = goalReward;
                    }
                }
            }
            // Only the first percent goal in list order whose Success equals win and whose Percent
            // the damage reaches is counted, because of the break.
            foreach (MeritTemplate meritTemplate in AttackTemplates)
            {
                if (meritTemplate.Percent != 0f && meritTemplate.Success == win && combat.CombatState.instance.DamagePercent >= meritTemplate.Percent)
                {
                    float reward = meritTemplate.Reward;
                    merit += reward;
                    if (awards != null)
                    {
                        awards[meritTemplate.Locale] = reward;
                    }
                    break;
                }
            }
            if (win)
            {
                if (combat.CombatState.instance.CreditsDockAttackRewards != 0)
                {
                    float dockReward = (float)combat.CombatState.instance.CreditsDockAttackRewards;
                    merit += dockReward;
                    if (awards != null)
                    {
                        if (combat.CombatState.instance.CreditsDockAttackCount == 1)
                        {
                            awards[Localizer.lookup("merit:creditsDockRewardSingle", (Dictionary<string, string>)null)] = dockReward;
                        }
                        else
                        {
                            awards[Localizer.lookup("merit:creditsDockRewardMultiple", Localizer.sub("value", combat.CombatState.instance.CreditsDockAttackCount.ToString()))] = dockReward;
                        }
                    }
                }
                // Only threat combats tied to a meta sector earn this. The label depends on
                // whether MetaMap.getOperationNeighbor finds a neighbour for the sector.
                if (combat.CombatState.MetaSectorId >= 0 && combat.CombatState.Type == combat.CombatState.EType.Threat)
                {
                    float threatReward = Rewards.Templates[Rewards.ThreatWin].Reply[2];
                    merit += threatReward;
                    if (awards != null)
                    {
                        if (MetaMap.getOperationNeighbor(combat.CombatState.MetaSectorId) >= 0)
                        {
                            awards[Localizer.lookup("merit", "successfulOperationThreat", (Dictionary<string, string>)null)] = threatReward;
                        }
                        else
                        {
                            awards[Localizer.lookup("merit", "successfulThreat", (Dictionary<string, string>)null)] = threatReward;
                        }
                    }
                }
            }
            // With no merit, the multiplier and the player update are both skipped, and 0 is
            // returned.
            if (merit > 0f)
            {
                metaMap.MetaData metaData = metaMap.MetaData.getMetaData(UserSerialization.ELocation.Home);
                float influenceMultiplier = metaData.getInfluenceMultiplier(MetaMap.OperationInfluence.Attack);
                if (influenceMultiplier != 1f)
                {
                    if (awards != null)
                    {
                        // The boost line shows the multiplier as a percent change, for example
                        // 1.25 becomes 25. Its amount is the rounded-up difference, computed
                        // before merit is scaled below.
                        int boostPercent = Mathf.RoundToInt((influenceMultiplier - 1f) * 100f);
                        string key = Localizer.lookup("merit", "boostAmount", Localizer.sub("value", boostPercent.ToString()));
                        awards[key] = (float)Mathf.CeilToInt(merit * influenceMultiplier - merit);
                    }
                    // Continuing the example, merit 30 with 1.25 becomes 37.5 and is credited as
                    // 38. A multiplier below 1 gives a negative boost line.
                    merit *= influenceMultiplier;
                }
                merit = (float)Mathf.CeilToInt(merit);
                player.updateResources(ResourceType.Merit, (int)merit, Player.EUpdateResourcesContext.Victory, null);
            }
            return merit;
        }

        /// <summary>
        /// One reward event; SourceId stays 0 for events that combatComplete records.
        /// </summary>
        private class SuccessfulDefense
        {
            public int TemplateId;

            public int SourceId;
        }

        /// <summary>
        /// Per-combat wrapper around a template, holding its counters and whether it has succeeded
        /// in this combat.
        /// </summary>
        public class RuntimeTemplate
        {
            public MeritTemplate Template;

            public List<string> ConcurrentDamage;

            public Dictionary<int, int> Tallies;

            public int Tally;

            public bool Success;

            /// <summary>
            /// Tallies exists only for non-Global templates; the per-source methods check Global
            /// first, so they never touch it when it is null.
            /// </summary>
            public RuntimeTemplate(MeritTemplate template)
            {
                Template = template;
                Tally = 0;
                Success = false;
                if (!template.Global)
                {
                    Tallies = new Dictionary<int, int>();
                }
            }

            /// <summary>
            /// Compares the root of the id, not the id itself, so any upgrade of a listed unit
            /// matches.
            /// </summary>
            public bool sourceMatch(string id)
            {
                if (Template.Source != null)
                {
                    string root = UpgradeMatrix.getRoot(id);
                    if (Array.IndexOf(Template.Source, root) < 0)
                    {
                        return false;
                    }
                }
                return true;
            }

            public bool targetMatch(PlayerControlledAI ai)
            {
                if (Template.Disabled)
                {
                    return ai.Disabled;
                }
                return true;
            }

            /// <summary>
            /// Counts one hit for this source only when AllDestroyed and None both hold. It returns
            /// true once the source's count reaches Count, and done(sourceId) then keeps that
            /// source from counting again.
            /// </summary>
            public bool success(int sourceId)
            {
                if (Template.Global)
                {
                    return success();
                }
                if (checkDestroyed() && checkNone())
                {
                    if (!Tallies.ContainsKey(sourceId))
                    {
                        Tallies[sourceId] = 1;
                    }
                    else
                    {
                        Tallies[sourceId]++;
                    }
                    if (Tallies[sourceId] >= Template.Count)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// True once this source has reached Count, or for Global templates once the shared
            /// goal has succeeded.
            /// </summary>
            public bool done(int sourceId)
            {
                if (Template.Global)
                {
                    return Success;
                }
                if (Tallies.ContainsKey(sourceId))
                {
                    return Tallies[sourceId] >= Template.Count;
                }
                return false;
            }

            /// <summary>
            /// Shared counter used by Global templates, Kill goals and concurrent damage goals. It
            /// sets Success when the counter reaches Count. With Count 0, the first qualifying call
            /// succeeds.
            /// </summary>
            public bool success()
            {
                if (checkDestroyed() && checkNone())
                {
                    Tally++;
                    if (Tally >= Template.Count)
                    {
                        Success = true;
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Fails when any listed type still has objects, as counted by ObjectManager with these
            /// arguments.
            /// </summary>
            public bool checkDestroyed()
            {
                if (Template.AllDestroyed != null)
                {
                    foreach (string type in Template.AllDestroyed)
                    {
                        int num = ObjectManager.instance.count(type, true, true, true);
                        if (num > 0)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }

            /// <summary>
            /// Same as checkDestroyed, but the count is called with a different second argument.
            /// </summary>
            public bool checkNone()
            {
                if (Template.None != null)
                {
                    foreach (string type in Template.None)
                    {
                        int num = ObjectManager.instance.count(type, true, false, true);
                        if (num > 0)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }

            /// <summary>
            /// Each listed type must have at least Count objects; with Count 0 it always passes.
            /// </summary>
            public bool checkHave()
            {
                if (Template.Have != null)
                {
                    foreach (string type in Template.Have)
                    {
                        int num = ObjectManager.instance.count(type, true, true, false);
                        if (num < Template.Count)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Callback that parse invokes once for each defense template it selects.
        /// </summary>
        public delegate void OnNewReward(MeritTemplate template);
    }
}
