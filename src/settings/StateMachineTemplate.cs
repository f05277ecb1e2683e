/*
 * Reads state machine definitions from a parsed config dictionary into the static Templates
 * registry, keyed by machine name. Each template holds an initial state name, an optional placed
 * state name, a destroyed-transition map and the states in config order. createStateMachine looks
 * a template up by name, builds the machine, creates every state by reflection from its Class name
 * and registers it under its Name. Init must run before createStateMachine, because lookups only
 * find templates already stored, and the init mode then picks the starting state.
 */
using System;
using System.Collections.Generic;
using units;
using Engine;

namespace settings
{
    public class StateMachineTemplate : SettingsReader
    {
        /// <summary>
        /// Shared registry filled by Init. A machine name that appears twice overwrites the earlier
        /// template, because Init stores entries through the indexer.
        /// </summary>
        public static Dictionary<string, StateMachineTemplate> Templates = new Dictionary<string, StateMachineTemplate>(12);

        public string InitState;
        public string PlacedState;

        /// <summary>
        /// Values are stored via ToString. The map is empty, never null, when config has no
        /// destroyedTransitionMap.
        /// </summary>
        public Dictionary<string, string> DestroyedTransitionMap;

        public StateTemplate[] States;

        public bool ProgressBar;

        public class StateTemplate
        {
            public string Name;
            public string Class;
            public string Success;
            public string Failure;
            public float Seconds;
            /// <summary>
            /// Left null when a state has no Data key. Otherwise it holds the config sub-dictionary
            /// itself, not a copy.
            /// </summary>
            public Dictionary<string, object> Data;
        }

        public static void Init(Dictionary<string, object> config)
        {
            if (!config.ContainsKey("stateMachines"))
            {
                Logger.Crash("config does not contain stateMachines data");
            }
            var smDictionary = (Dictionary<string, object>)config["stateMachines"];

            foreach (var sm in smDictionary)
            {
                var smProperties = (Dictionary<string, object>)sm.Value;

                var smTemplate = new StateMachineTemplate();
                // "init" is read with getString, while "placed" uses getPossibleString.
                // PlacedState can therefore be null, and that is checked only in
                // createStateMachine for NewPlayer mode.
                smTemplate.InitState = getString(smProperties, "init");
                smTemplate.PlacedState = getPossibleString(smProperties, "placed");

                smTemplate.ProgressBar = getPossibleBool(smProperties, "progressBar");

                smTemplate.DestroyedTransitionMap = new Dictionary<string, string>();
                Object transitionMapObject = getPossibleObject(smProperties, "destroyedTransitionMap");
                if (transitionMapObject != null)
                {
                    var transitionDic = (Dictionary<string, object>)transitionMapObject;
                    foreach (var kvp in transitionDic)
                    {
                        smTemplate.DestroyedTransitionMap.Add(kvp.Key, kvp.Value.ToString());
                    }
                }
                // "states" is read directly rather than through a getPossible helper, so every
                // machine entry is expected to carry a states list.
                var statesList = (List<object>)smProperties["states"];

                int stateIndex = 0;
                // The array is sized to the list, and stateIndex fills it in list order, so States
                // keeps the config order.
                smTemplate.States = new StateTemplate[statesList.Count];
                foreach (var s in statesList)
                {
                    var stateProperties = (Dictionary<string, object>)s;
                    var stateTemplate = new StateTemplate();
                    stateTemplate.Name = getString(stateProperties, "Name");
                    stateTemplate.Class = getString(stateProperties, "Class");
                    stateTemplate.Success = getPossibleString(stateProperties, "Success");
                    stateTemplate.Failure = getPossibleString(stateProperties, "Failure");
                    stateTemplate.Seconds = getPossibleFloat(stateProperties, "Seconds");
                    if (stateProperties.ContainsKey("Data"))
                    {
                        stateTemplate.Data = (Dictionary<string, object>)stateProperties["Data"];
                    }
                    smTemplate.States[stateIndex] = stateTemplate;
                    stateIndex++;
                }

                Templates[sm.Key] = smTemplate;
            }
        }

        public static Statemachine createStateMachine(UnityEngine.GameObject gameObject, ObjectTemplate objectTemplate, units.ProgressBar bar, string name, bool init, units.StateMachineAI.EInitMode initMode, object initData)
        {
            if (!Templates.ContainsKey(name))
            {
                Logger.Crash("No statemachine found named " + name);
            }
            var machineTemplate = Templates[name];

            Statemachine machine = null;
            if (name == "pad")
            {
                machine = new units.states.pad.PadStateMachine(gameObject, name);
            }
            else
            {
                machine = new Statemachine(gameObject, name);
            }
            machine.Template = machineTemplate;

            foreach (var st in machineTemplate.States)
            {
                // Class is relative to the units.states namespace. For example, Class "pad.Foo"
                // resolves to "units.states.pad.Foo". The Type.GetType name has no assembly
                // qualification, so the type must be found by that lookup.
                var className = "units.states." + st.Class;
                Type stateType = Type.GetType(className);
                if (stateType == null)
                {
                    Logger.Crash("Unable to find state type " + className);
                }
                // Activator.CreateInstance needs a parameterless constructor on the state type.
                var state = (units.states.TemplateState)Activator.CreateInstance(stateType);
                if (state == null)
                {
                    Logger.Crash("Unable to create state " + className);
                }
                // Every state receives the same machine, template objects, bar and init flag. It
                // is then registered under its template Name, in template order.
                state.initState(machine, st, objectTemplate, bar, init);
                machine.addState(st.Name, state);
            }

            // When init is false, the machine is returned with all states registered but no
            // starting state chosen.
            if (init)
            {
                if (initMode == units.StateMachineAI.EInitMode.NewPlayer)
                {
                    if (machineTemplate.PlacedState == null)
                    {
                        Logger.Crash("Statemachine must have placed state if starting on map " + name);
                    }
                    machine.init(machineTemplate.PlacedState, initData);
                }
                else if (initMode == units.StateMachineAI.EInitMode.Upgrade)
                {
                    // Upgrade mode always starts in the state named "upgrade", regardless of the
                    // template's InitState. That name must match a state Name in the template.
                    machine.init("upgrade", initData);
                    if (startClicked(objectTemplate))
                    {
                        machine.click();
                    }
                }
                else
                {
                    // Any other mode starts in InitState and passes no init data.
                    machine.init(machineTemplate.InitState);
                }
            }

            return machine;
        }

        private static bool startClicked(ObjectTemplate objectTemplate)
        {
            // Only hangar templates are gated: for them, the start click waits until tutorial step
            // 22 is done for the Home player. Every other template returns true.
            if (objectTemplate is HangarObjectTemplate)
            {
                var player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
                if (!player.TutorialData.isDone(22))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
