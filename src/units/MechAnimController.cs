/*
 * Drives a unit's legacy Animation component on two layers, lower body and upper body, from
 * animation modes that StateDispatcher events switch on and off. The event handlers only change
 * per-mode flags, per-mode durations and pending-removal timers, and then mark the controller
 * dirty. Update counts down those removals. On a dirty frame it also walks each layer's priority
 * list and starts the highest-priority flagged mode that has a clip on that layer. Every frame it
 * reapplies the unit speed modifier to speed-affected clips and can pin the turret bone above the
 * hips. Start must build every table before it subscribes to events and plays the initial mode.
 */
using UnityEngine;

namespace units {
    public class MechAnimController : MonoBehaviour {
        /// <summary>
        /// Each value indexes m_flags and m_times, so Max serves both as the array length and as
        /// the marker in m_currentModes for a layer with no mode started yet.
        /// </summary>
        public enum EMode {
            None = 0,
            Idle = 1,
            Idle02 = 2,
            Die = 3,
            Selected = 4,
            Shoot = 5,
            Aim = 6,
            Reload = 7,
            Move = 8,
            MoveBackwards = 9,
            Ability = 10,
            AbilityStart = 11,
            AbilityEnd = 12,
            Deploy = 13,
            Ability01 = 14,
            Ability02 = 15,
            Ability03 = 16,
            Damaged = 17,
            RepairComplete = 18,
            Chosen = 19,
            NoWeapon = 20,
            Research = 21,
            Custom = 22,
            Max = 23,
        }

        /// <summary>
        /// A pending clear of one mode. Update replaces a negative Timeout with the length of the
        /// mode's clip before it starts counting down.
        /// </summary>
        public class Remove {
            public EMode Mode;
            public float Timeout;
        }

        public const int LAYER_LOWER = 0;
        public const int LAYER_UPPER = 1;
        private const int LAYER_MAX = 2;

        /// <summary>
        /// Fixed number of pending-removal slots; setRemove crashes when every slot holds some
        /// other mode.
        /// </summary>
        private const int MAX_REMOVES = 16;

        public EMode InitialMode = EMode.Idle;
        /// <summary>
        /// When true, Idle and Damaged start at one random offset that Start picks once for each
        /// unit.
        /// </summary>
        public static bool RANDOMISE_IDLE = false;

        public UnitAI AI;
        /// <summary>
        /// Distance along the hips' up axis at which Update places the turret every frame; zero
        /// turns this fixed link off.
        /// </summary>
        public float HipTurretLink = 0.2f;
        /// <summary>
        /// Used only when HipTurretLink is zero, while the lower layer shows Move or MoveBackwards
        /// and the upper layer shows a different mode.
        /// </summary>
        public float DynamicHipTurretLink;

        private Animation m_anim;
        private Transform m_hips;
        private Transform m_turret;

        /// <summary>
        /// Per-mode on/off requests. Several can be on at once, and the priority lists decide which
        /// one plays on each layer.
        /// </summary>
        private bool[] m_flags;
        private EMode[] m_currentModes;
        /// <summary>
        /// Requested play duration in seconds for each mode; zero means the clip plays at its own
        /// length.
        /// </summary>
        private float[] m_times;
        /// <summary>
        /// Speeds derived from a requested duration, keyed by clip name; Update uses them in place
        /// of the plain unit speed.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, float> m_speeds; 
        /// <summary>
        /// For each layer, modes ordered from highest to lowest priority.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, EMode[]> m_priorities;
        /// <summary>
        /// Names of existing clips whose speed follows the unit speed modifier.
        /// </summary>
        private System.Collections.Generic.HashSet<string> m_useSpeed; 

        private Remove[] m_toRemove;
        private System.Collections.Generic.Dictionary<EMode, string> m_modeMapping;
        private float m_randomIdleStart;

        //mods
        private float m_speed;

        //general
        private int m_id;

        /// <summary>
        /// Every event sets this, so Update reselects both layers once per frame rather than once
        /// per event.
        /// </summary>
        private bool m_dirty;

        //other flags
        private bool m_resetShoot;
        /// <summary>
        /// True until the first dirty pass after Start or OnEnable; while set, startMode jumps
        /// straight into a clip instead of cross-fading.
        /// </summary>
        private bool m_firstSet;


        private void Start() {
            useGUILayout = false;

            m_speed = 1.0f;
            m_flags = new bool[(int)EMode.Max];
            m_times = new float[(int)EMode.Max];
            
            m_speeds = new System.Collections.Generic.Dictionary<string, float>();


            m_toRemove = new Remove[MAX_REMOVES];
            // Max here means no mode has been started on that layer yet.
            m_currentModes = new EMode[(int)LAYER_MAX] { EMode.Max, EMode.Max};
            m_useSpeed = new System.Collections.Generic.HashSet<string>();

            // Earlier entries win. Die comes first on both layers. Reload is last on the lower
            // layer but sits above Shoot on the upper layer, so while reloading the legs still
            // show any other flagged mode.
            m_priorities = new System.Collections.Generic.Dictionary<int, EMode[]>() {
                {(int)LAYER_LOWER, new[]{
                        EMode.Die,
                        EMode.MoveBackwards,
                        EMode.Move,
                        EMode.Deploy,
                        EMode.Ability03,
                        EMode.Ability02,
                        EMode.Ability01,
                        EMode.AbilityEnd,
                        EMode.AbilityStart,
                        EMode.Ability,
                        EMode.Shoot,
                        EMode.Aim,
                        EMode.NoWeapon,
                        EMode.Custom,
                        EMode.RepairComplete,
                        EMode.Damaged,
                        EMode.Chosen,
                        EMode.Selected,
                        EMode.Research,
                        EMode.Idle02,
                        EMode.Idle,
                        EMode.Reload,
                    }
                },
                {(int)LAYER_UPPER, new[]{

                        EMode.Die,
                        EMode.Deploy,
                        EMode.AbilityEnd,
                        EMode.Ability03,
                        EMode.Ability02,
                        EMode.Ability01,
                        EMode.AbilityStart,
                        EMode.Ability,
                        EMode.Reload,
                        EMode.Shoot,
                        EMode.Aim,
                        EMode.MoveBackwards,
                        EMode.Move,
                        EMode.NoWeapon,
                        EMode.Custom,
                        EMode.RepairComplete,
                        EMode.Damaged,
                        EMode.Chosen,
                        EMode.Selected,
                        EMode.Research,
                        EMode.Idle02,
                        EMode.Idle,
                    }
                },
            };

            // Research and Custom reuse the Idle clips, and Move maps to MoveForwards. None and
            // Max have no entry, so getClipName throws for them.
            m_modeMapping = new System.Collections.Generic.Dictionary<EMode, string>() {
                { EMode.Idle, "Idle" },
                { EMode.Idle02, "Idle02" },
                { EMode.Selected, "Selected" },
                { EMode.Die, "Die" },
                { EMode.Shoot, "Shoot" },
                { EMode.Aim, "Aim" },
                { EMode.Reload, "Reload" },
                { EMode.Move, "MoveForwards" },
                { EMode.MoveBackwards, "MoveBackwards" },
                { EMode.Deploy, "Deploy" },
                { EMode.AbilityStart, "AbilityStart" },
                { EMode.AbilityEnd, "AbilityEnd" },
                { EMode.Ability, "Ability" },
                { EMode.Ability01, "Ability01" },
                { EMode.Ability02, "Ability02" },
                { EMode.Ability03, "Ability03" },
                { EMode.Damaged, "Damaged" },
                { EMode.Chosen, "Chosen" },
                { EMode.Research, "Idle" },
                { EMode.Custom, "Idle" },
                { EMode.RepairComplete, "RepairComplete" },
                { EMode.NoWeapon, "NoWeapon" },
            };

            m_anim = (Animation)gameObject.GetComponentInChildren(typeof(Animation));
            m_id = gameObject.GetInstanceID();
            m_hips = utils.UnityUtils.getTransform(gameObject, "Hips");
            m_turret = utils.UnityUtils.getTransform(gameObject, "TURRET");

            if (m_turret == null) {
                m_turret = utils.UnityUtils.getTransform(gameObject, "Turret");
            }

            //bile man anim rigging alternatives
            if (m_hips == null) {
                m_hips = utils.UnityUtils.getTransform(gameObject, "BONE_Hips");
            }
            if (m_hips == null) {
                m_hips = utils.UnityUtils.getTransform(gameObject, "Waist");
            }

            // Update needs both transforms for the hip-turret link.
            if (m_hips == null || m_turret == null) {
                Logger.Crash("unable to locate hips or turret");
            }

            // Clips whose names start with "Upper" go on the upper layer and all others go on the
            // lower layer, matching the prefixes getClip builds, so one clip from each layer can
            // play together.
            foreach (AnimationState a in m_anim) {
                string name = a.clip.name;
                if (name.StartsWith("Upper")) {
                    m_anim[name].layer = LAYER_UPPER;
                }
                else {
                    m_anim[name].layer = LAYER_LOWER;
                }
            }

            // The offset comes from the lower Idle clip; for example, a 2 s clip gives an offset
            // between 0 and 2 s.
            if (RANDOMISE_IDLE) {
                string idle = getClipName(LAYER_LOWER, EMode.Idle);
                if (m_anim[idle]) {
                    m_randomIdleStart = Random.Range(0.0f, m_anim[idle].length);
                }
            }

            // Collects the clips of speed-affected modes. Custom maps to the same Idle clips, and
            // the set stores them once.
            for (EMode mode = EMode.None + 1; mode < EMode.Max; ++mode) {
                if (affectedBySpeed(mode)) {
                    string upper = getClip(LAYER_UPPER, m_modeMapping[mode]);
                    string lower = getClip(LAYER_LOWER, m_modeMapping[mode]);
                    if (m_anim[upper]) {
                        m_useSpeed.Add(upper);
                    }
                    if (m_anim[lower]) {
                        m_useSpeed.Add(lower);
                    }
                }
            }


            // Subscribes only after all tables exist, because the handlers index them.
            units.states.StateDispatcher.instance.OnSetAnimation += onSetAnimation;
            units.states.StateDispatcher.instance.OnSpeedModifierUpdated += onSpeedModifierUpdated;

            m_firstSet = true;
            // Flags InitialMode with no timer. Because m_firstSet is true, the clip starts at time
            // zero without a cross-fade, and the direct Update call applies it in this frame.
            onSetAnimation(m_id, InitialMode, true, false, -1);
            Update();
        }

        private void OnEnable() {
            // After re-enabling, the next Update reselects both layers using the jump-in start
            // rather than a cross-fade.
            m_firstSet = true;
            m_dirty = true;
        }

        private void OnDestroy() {
            units.states.StateDispatcher.instance.OnSetAnimation -= onSetAnimation;
            units.states.StateDispatcher.instance.OnSpeedModifierUpdated -= onSpeedModifierUpdated;
            // m_priorities is null when the object is destroyed before Start has run, and then the
            // other tables are null as well.
            if (m_priorities != null) {
                m_priorities.Clear();
                m_modeMapping.Clear();
                m_useSpeed.Clear();
            }
            m_anim = null;
            m_hips = null;
            m_turret = null;
            m_flags = null;
            m_times = null;
            m_speeds = null;
            m_priorities = null;
            m_toRemove = null;
            m_modeMapping = null;
            m_useSpeed = null;
        }

        private void Update() {
            float dt = Time.deltaTime;
            // Example: Shoot set with time true gets Timeout -1. If Lower_Shoot is missing and
            // Upper_Shoot lasts 0.8 s, Timeout becomes 0.8 and the flag clears about 0.8 s later.
            // If neither clip exists, Timeout stays negative and the mode clears in this same
            // frame.
            for (int i = 0; i < MAX_REMOVES; ++i) {
                Remove r = m_toRemove[i];
                if (r != null) {
                    if (r.Timeout < 0.0f) {
                        string name = getClipName(LAYER_LOWER, r.Mode);
                        if (m_anim[name]) {
                            r.Timeout = m_anim[name].length;
                        }
                        else {
                            name = getClipName(LAYER_UPPER, r.Mode);
                            if (m_anim[name]) {
                                r.Timeout = m_anim[name].length;
                            }
                        }
                    }
                    r.Timeout -= dt;
                    if (r.Timeout <= 0.0f) {
                        // Clearing also nulls this slot through removeFromRemoves and marks the
                        // controller dirty, so the layers are reselected further down in this same
                        // Update.
                        onSetAnimation(m_id, r.Mode, false, false, -1);
                        m_toRemove[i] = null; //remove trigger
                    }
                }
            }

            if (m_dirty) {
                // Rewinds Shoot before reselection, because startMode only calls Play on a clip
                // that is already playing, and Play does not rewind it.
                resetShoot();
                updateLayer(LAYER_LOWER);
                updateLayer(LAYER_UPPER);
                m_firstSet = false;
                m_dirty = false;
            }


            // Runs every frame, so a changed m_speed reaches running clips even without a
            // reselect.
            foreach (string clip in m_useSpeed) {
                float speed = m_speed;
                if (m_speeds.ContainsKey(clip)) {
                    // A timed clip keeps its speed from setTime, which already includes the unit speed.
                    speed = m_speeds[clip];
                }
                AnimationState state = m_anim[clip];
                if (state.speed != speed) { //set the speed if it's changed
                    state.speed = speed;
                }
            }


            float link = HipTurretLink;
            if (link == 0.0f && DynamicHipTurretLink != 0.0f) {
                if (m_currentModes[LAYER_LOWER] == EMode.Move || m_currentModes[LAYER_LOWER] == EMode.MoveBackwards) {
                    if (m_currentModes[LAYER_LOWER] != m_currentModes[LAYER_UPPER]) {
                        link = DynamicHipTurretLink;
                    }
                }
            }
            if (link != 0.0f) {
                // Example: with a link of 0.2, the turret sits 0.2 units along the hips' up axis
                // from the hips.
                m_turret.position = m_hips.position + m_hips.up * link;
            }
        }

        private void resetShoot() {
            if (m_resetShoot) {
                m_resetShoot = false;
                string shoot = getClipName(LAYER_UPPER, EMode.Shoot);
                if (m_anim[shoot]) {
                    m_anim[shoot].time = 0.0f;
                }
            }
        }

        /// <summary>
        /// Starts the first flagged mode that has a clip on this layer; a flagged mode without a
        /// clip here falls through to the next one. When nothing is flagged, the layer keeps
        /// whatever it was playing.
        /// </summary>
        private void updateLayer(int layer) {
            EMode[] priority = m_priorities[layer];
            foreach(EMode mode in priority) {
                if (m_flags[(int)mode]) {
                    if (startMode(layer, mode)) {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only when the layer has no clip for the mode. In that case m_currentModes
        /// is left unchanged.
        /// </summary>
        private bool startMode(int layer, EMode mode) {
            string name = getClipName(layer, mode);
            if (m_anim[name]) {
                m_currentModes[layer] = mode;
                // A clip that is already playing is played again without rewinding, except
                // AbilityStart and Chosen, which are left as they are.
                if (m_anim.IsPlaying(name)) {
                    if (mode != EMode.AbilityStart && mode != EMode.Chosen) {
                        if (randomStart(mode)) {
                            m_anim[name].time = m_randomIdleStart;
                        }
                        m_anim.Play(name);
                    }
                }
                else if (m_firstSet || mode == EMode.Shoot || mode == EMode.Deploy || mode == EMode.Ability01 || mode == EMode.Ability02) { 
                    //some animations (usually first queued ones) do not change speed
                    //so we set the time directly, these are instant actions anyways
                    if (randomStart(mode)) {
                        m_anim[name].time = m_randomIdleStart;
                    }
                    else {
                        m_anim[name].time = 0.0f;
                    }
                    // Starts without a cross-fade, so the clip shows at once.
                    m_anim.Play(name);
                }
                else {

                    if (randomStart(mode)) {
                        m_anim[name].time = m_randomIdleStart;
                        m_anim.Play(name);
                    }
                    else { 
                        // Example: m_times[Ability01] is 2 s, the clip lasts 1 s and m_speed is
                        // 1.5, giving 1 / 2 × 1.5 = 0.75. That value is kept in m_speeds for
                        // Update. Without a duration, any stored speed for the clip is dropped and
                        // the plain unit speed applies.
                        float speed = m_speed;
                        if (m_times[(int)mode] != 0.0f) {
                            float additive = setTime(mode, name, m_times[(int)mode]);
                            m_speeds[name] = additive;
                            speed = additive;
                        }
                        else {
                            m_speeds.Remove(name);
                        }

                        // Fades in over 0.25 s. Time and speed are set below on the returned
                        // queued state.
                        AnimationState nextState = m_anim.CrossFadeQueued(name, 0.25f, QueueMode.PlayNow); //dependent on Queued mode being 2
                        if (layer == LAYER_UPPER) {
                            if (mode == EMode.Move || mode == EMode.MoveBackwards) {
                                // The upper Move clip starts at the lower clip's current time, so
                                // both halves of the walk stay in step.
                                string lowLayer = getClipName(LAYER_LOWER, mode);
                                if (m_anim[lowLayer]) {
                                    AnimationState state = m_anim[lowLayer];
                                    nextState.time = state.time;
                                }
                            }
                        }

                        // At a speed of exactly 1 the queued state keeps its default speed.
                        if (speed != 1.0f) {
                            nextState.name = name;
                            nextState.speed = speed;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        private bool randomStart(EMode mode) {
            // Only Idle and Damaged use the shared random offset, and only when RANDOMISE_IDLE is
            // on.
            return RANDOMISE_IDLE && (mode == EMode.Idle || mode == EMode.Damaged);
        }

        private void setTime(EMode mode, float seconds) {
            // Applies one duration to the mode's upper and lower clips.
            setTime(mode, getClipName(LAYER_UPPER, mode), seconds);
            setTime(mode, getClipName(LAYER_LOWER, mode), seconds);
        }

        private float setTime(EMode mode, string clipName, float seconds) {
            // Speed is clip length divided by the requested seconds, multiplied by m_speed for
            // speed-affected modes; it is 1 when the clip is missing. startMode only calls this
            // with a nonzero duration.
            float speed = 1.0f;
            if (m_anim[clipName]) {
                speed = m_anim[clipName].length/seconds;
                if (affectedBySpeed(mode)) {
                    speed *= m_speed;
                }
                m_anim[clipName].speed = speed;
            }
            return speed;
        }

        //effect unit timings 
        private bool affectedBySpeed(EMode mode) {
            // Among the real modes this is true only for Idle, Selected, Move, MoveBackwards,
            // Ability01 to Ability03, and Custom.
            return mode != EMode.Idle02 && mode != EMode.Die && mode != EMode.Reload && mode != EMode.Shoot && mode != EMode.Aim &&
                   mode != EMode.Ability && mode != EMode.AbilityEnd && mode != EMode.AbilityStart && mode != EMode.Deploy 
                   && mode != EMode.Damaged && mode != EMode.RepairComplete && mode != EMode.Chosen && mode != EMode.NoWeapon 
                   && mode != EMode.Research;
        }

        private void setRemove(EMode mode, float delay, bool setSeconds) {
            // An existing entry for the mode only gets its timeout replaced, so each mode holds at
            // most one slot.
            bool exists = false;
            for (int i = 0; i < MAX_REMOVES; ++i) {
                Remove r = m_toRemove[i];
                if (r != null && r.Mode == mode) {
                    r.Timeout = delay;
                    exists = true;
                    break;
                }
            }
            if (!exists) {
                Remove r = new Remove();
                r.Mode = mode;
                r.Timeout = delay;
                for (int i = 0; i < MAX_REMOVES; ++i) {
                    if (m_toRemove[i] == null) {
                        m_toRemove[i] =  r;
                        exists = true;
                        break;
                    }
                }
            }

            if (!exists) {
                Logger.Crash("no free slots for anim removal");
            }
        }

        public void debugOnSetAnimation(int id, EMode mode, bool set, bool time) { //time use for self triggering
            // Public entry that goes through the same handler, with no requested duration.
            onSetAnimation(id, mode, set, time, -1);
        }

        private void onSpeedModifierUpdated(int id, object data) {
            if (id == m_id) {
                // data must be a boxed float; any other boxed type makes this cast throw.
                m_speed = (float)data;
                m_dirty = true;
            }
        }

        /// <summary>
        /// Handles every mode change for this unit only. With set, a mode turns on; without set, it
        /// turns off at once or after a delay. Every call marks the controller dirty.
        /// </summary>
        private void onSetAnimation(int id, EMode mode, bool set, bool time, float seconds) { //time = self triggering
            if (id == m_id) {
                if (set) {
                    m_flags[(int)mode] = true;
                    m_times[(int)mode] = 0.0f;
                    // Setting any other mode clears a Shoot rewind that is still pending.
                    m_resetShoot = mode == EMode.Shoot;
                    // With time, the mode clears after its clip length. With positive seconds, the
                    // clip is stretched to that duration and cleared after it. Otherwise it stays
                    // on until cleared, and any pending removal is cancelled.
                    if (time) {
                        setRemove(mode, -1, false);
                    }
                    else if (seconds > 0.0f) {
                        m_times[(int)mode] = seconds;
                        setRemove(mode, seconds, true);
                    }
                    else {
                        removeFromRemoves(mode);
                    }
                }
                else if (seconds > 0.0f) {
                    // The mode turns off after the given seconds, after 0.2 s when time is set, or
                    // otherwise immediately.
                    setRemove(mode, seconds, false);
                }
                else if (time) {
                    setRemove(mode, 0.2f, false);
                }
                else {
                    m_flags[(int)mode] = false;
                    removeFromRemoves(mode);
                }
                m_dirty = true;
            }
        }

        private void removeFromRemoves(EMode mode) {
            // Clears every slot that holds this mode.
            for (int i = 0; i < MAX_REMOVES; ++i) {
                Remove r = m_toRemove[i];
                if (r != null && r.Mode == mode) {
                    m_toRemove[i] = null;
                }
            }
        }

        private string getClipName(int layer, EMode mode) {
            return getClip(layer, m_modeMapping[mode]);
        }

        private string getClip(int layer, string clip){
            // Any layer other than the lower one gets "Upper_"; for example, Move on the lower
            // layer gives "Lower_MoveForwards".
            string name = layer == LAYER_LOWER ? "Lower_" : "Upper_";
            name += clip;
            return name;
        }
    }
}
