using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

namespace settings
{
    /// <summary>
    /// The tutorial's sequences, read from the "tutorialSequences" section of the config. Each
    /// sequence is an ordered list of steps (subclasses of tutorial.Action, named by "Type"); execute
    /// runs a fresh copy of it on a tutorial.TutorialExecuter, one step after another.
    /// </summary>
    public class TutorialSequences : SettingsReader
    {
        /// <summary>
        /// Tutorial ids of the deploy screen's introductions, as recorded in the player's
        /// tutorial data.
        /// </summary>
        public enum ETutorialSequence
        {
            mechProgressionIntro = 40,
            loadoutIntro = 41,
            deploymentPopupPVP = 42,
            rigDeployIntro = 43,
            rigUpgradeIntro = 44,
        }

        private const string STEP_NAMESPACE = "tutorial.";
        private const string FIRST_LOADOUT = "firstLoadout";
        private const string RIG_CHALLENGE_INTRO = "rigChallengeIntro";
        private const string GENERIC_BASE_TUTORIAL = "genericBaseTutorial";
        private const string TUTORIAL_BATTLE = "tutorialBattle";
        private const string TUTORIAL_BATTLE_COMPLETE = "tutorialBattleComplete";

        public static Dictionary<string, SequenceTemplate> Templates;

        private static bool m_genericBaseStarted = false;

        public class SequenceTemplate
        {
            public string Id;
            public List<tutorial.Action> Actions;
            public bool DisposeOnCombatEnd;
            public bool DisposeOnSceneExit;
            public bool HideHints;
            public bool NoShowHintsOnExit;

            /// <summary>
            /// The tutorial id this sequence introduces; -1 when it belongs to none.
            /// </summary>
            public int TutorialId = -1;

            private List<Dictionary<string, object>> m_steps;
            private int m_current;
            private int m_completeId = -1;
            private GameObject m_executer;

            public SequenceTemplate()
            {
                Actions = new List<tutorial.Action>();
            }

            public tutorial.TutorialExecuter execute()
            {
                return execute(-1);
            }

            /// <summary>
            /// Runs a copy of the sequence. completeId, unless -1, is the tutorial id marked done
            /// when the last step has finished.
            /// </summary>
            public tutorial.TutorialExecuter execute(int completeId)
            {
                SequenceTemplate run = instance();
                run.m_completeId = completeId;

                GameObject obj = new GameObject("TutorialExecuter " + Id);
                tutorial.TutorialExecuter executer = obj.AddComponent<tutorial.TutorialExecuter>();
                executer.Template = run;
                run.m_executer = obj;
                return executer;
            }

            /// <summary>
            /// A sequence read from the config gets new steps for each run, as steps keep their
            /// state; one built in code runs its own steps.
            /// </summary>
            private SequenceTemplate instance()
            {
                if (m_steps == null)
                {
                    return this;
                }

                SequenceTemplate run = new SequenceTemplate();
                run.Id = Id;
                run.DisposeOnCombatEnd = DisposeOnCombatEnd;
                run.DisposeOnSceneExit = DisposeOnSceneExit;
                run.HideHints = HideHints;
                run.NoShowHintsOnExit = NoShowHintsOnExit;
                run.TutorialId = TutorialId;
                foreach (Dictionary<string, object> step in m_steps)
                {
                    tutorial.Action action = createAction(step);
                    if (action != null)
                    {
                        run.Actions.Add(action);
                    }
                }
                return run;
            }

            /// <summary>
            /// Starts the first step; a sequence without steps is done at once.
            /// </summary>
            public void init()
            {
                m_current = 0;
                if (Actions.Count > 0)
                {
                    Actions[0].init();
                }
                else
                {
                    complete();
                }
            }

            /// <summary>
            /// Runs the current step; when it is done the next one starts. Returns true once the
            /// last step has finished.
            /// </summary>
            public bool update(float time)
            {
                if (m_current >= Actions.Count)
                {
                    return true;
                }

                if (Actions[m_current].update(time))
                {
                    // A step may hand what it holds on to the next one (one text popup kept
                    // open for the next text) before it ends.
                    if (m_current + 1 < Actions.Count)
                    {
                        Actions[m_current].use(Actions[m_current + 1]);
                    }
                    Actions[m_current].deinit();
                    m_current++;
                    if (m_current < Actions.Count)
                    {
                        Actions[m_current].init();
                    }
                    else
                    {
                        complete();
                        return true;
                    }
                }
                return false;
            }

            private void complete()
            {
                if (m_completeId >= 0)
                {
                    world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
                    player.TutorialData.complete(m_completeId, false);
                }
            }

            /// <summary>
            /// Kills the sequence: the step that is running, if any, lets go of what it holds, and
            /// no further step runs.
            /// </summary>
            public void deinit()
            {
                if (m_current < Actions.Count)
                {
                    Actions[m_current].dispose();
                }
                m_current = Actions.Count;
            }

            /// <summary>
            /// Stops the sequence and removes the executer that runs it.
            /// </summary>
            public void dispose()
            {
                deinit();
                if (m_executer != null)
                {
                    UnityEngine.Object.Destroy(m_executer);
                    m_executer = null;
                }
            }

            public static SequenceTemplate parse(string id, Dictionary<string, object> data)
            {
                SequenceTemplate template = new SequenceTemplate();
                template.Id = id;
                template.DisposeOnCombatEnd = getPossibleBool(data, "DisposeOnCombatEnd");
                template.DisposeOnSceneExit = getPossibleBool(data, "DisposeOnSceneExit");
                template.HideHints = getPossibleBool(data, "HideHints");
                template.NoShowHintsOnExit = getPossibleBool(data, "NoShowHintsOnExit");
                template.TutorialId = getPossibleInt(data, "TutorialId", -1);

                template.m_steps = new List<Dictionary<string, object>>();
                if (data.ContainsKey("Actions"))
                {
                    foreach (object o in (List<object>)data["Actions"])
                    {
                        template.m_steps.Add((Dictionary<string, object>)o);
                    }
                }
                return template;
            }

            /// <summary>
            /// Builds the step class named by "Type" from the tutorial namespace, handing it its
            /// data. An unknown type is reported and left out.
            /// </summary>
            private static tutorial.Action createAction(Dictionary<string, object> step)
            {
                string type = getPossibleString(step, "Type");
                Type t = Type.GetType(STEP_NAMESPACE + type);
                if (t == null || !typeof(tutorial.Action).IsAssignableFrom(t))
                {
                    Logger.Crash("Unable to find tutorial step " + type);
                    return null;
                }
                return (tutorial.Action)Activator.CreateInstance(t, step);
            }
        }

        /// <summary>
        /// Replaces the whole table; each key of the section is a sequence id.
        /// </summary>
        public static void Init(Dictionary<string, object> config)
        {
            if (!config.ContainsKey("tutorialSequences"))
            {
                Logger.Crash("config does not contain tutorialSequences data");
            }

            Templates = new Dictionary<string, SequenceTemplate>();
            var dict = (Dictionary<string, object>)config["tutorialSequences"];
            foreach (var kvp in dict)
            {
                Templates[kvp.Key] = SequenceTemplate.parse(kvp.Key, (Dictionary<string, object>)kvp.Value);
            }
        }

        /// <summary>
        /// Returns null, after a report, for an id with no sequence.
        /// </summary>
        public static SequenceTemplate getSequence(string id)
        {
            SequenceTemplate template;
            if (id != null && Templates.TryGetValue(id, out template))
            {
                return template;
            }
            Logger.Crash("Unknown tutorial sequence " + id);
            return null;
        }

        private static SequenceTemplate findSequence(string id)
        {
            SequenceTemplate template;
            Templates.TryGetValue(id, out template);
            return template;
        }

        /// <summary>
        /// The sequence played during the scripted battle against the current tutorial target,
        /// "tutorialBattle" followed by the battle number; null outside those battles or when the
        /// battle has none.
        /// </summary>
        public static SequenceTemplate getTutorialBattleSequence()
        {
            if (combat.CombatState.TutorialTarget == null)
            {
                return null;
            }
            int index = Tutorial.targetIndex(combat.CombatState.TutorialTarget);
            if (index < 0)
            {
                return null;
            }
            return findSequence(TUTORIAL_BATTLE + (index + 1));
        }

        /// <summary>
        /// The sequence shown after tutorial battle number battle (from 1), or null when it has none.
        /// </summary>
        public static SequenceTemplate getTutorialBattleCompleteSequence(int battle)
        {
            return findSequence(TUTORIAL_BATTLE_COMPLETE + battle);
        }

        public static SequenceTemplate getFirstLoadoutSequence()
        {
            return getSequence(FIRST_LOADOUT);
        }

        /// <summary>
        /// The introduction to mech challenges, shown in the deploy screen of a challenge sector
        /// until its tutorial id is done; null otherwise.
        /// </summary>
        public static SequenceTemplate getRigChallengeIntroSequence(int sectorId)
        {
            if (!MetaMap.isMechChallenge(sectorId))
            {
                return null;
            }
            SequenceTemplate template = findSequence(RIG_CHALLENGE_INTRO);
            if (template == null || isDone(template))
            {
                return null;
            }
            return template;
        }

        private static bool isDone(SequenceTemplate template)
        {
            if (template.TutorialId < 0)
            {
                return false;
            }
            world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
            return player.TutorialData.isDone(template.TutorialId);
        }

        /// <summary>
        /// Entering the home base allows the generic base tutorial to start once more.
        /// </summary>
        public static void worldInit()
        {
            m_genericBaseStarted = false;
        }

        /// <summary>
        /// The generic base tutorial starts once per visit of the base, while no other sequence
        /// runs and its tutorial id is not done.
        /// </summary>
        public static bool genericBaseTutorialValid()
        {
            if (m_genericBaseStarted || Tutorial.CurrentTutorialExecuter != null)
            {
                return false;
            }
            SequenceTemplate template = findSequence(GENERIC_BASE_TUTORIAL);
            return template != null && !isDone(template);
        }

        public static void startGenericBaseTutorial()
        {
            SequenceTemplate template = getSequence(GENERIC_BASE_TUTORIAL);
            if (template != null)
            {
                m_genericBaseStarted = true;
                template.execute(template.TutorialId);
            }
        }
    }
}
