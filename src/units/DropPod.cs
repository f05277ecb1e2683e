/*
 * Plays a timed drop-pod landing over an existing target object. A static creator instantiates the
 * pod prefab at the target's position and attaches the component. Start finds the falling effect
 * and starts the fall animation, and Update then runs an optional start delay, an impact countdown
 * and an unpack countdown in that order. The impact step fires the shake, hit effect, sound,
 * unpack animation and OnImpact once, and the unpack step fires OnComplete once. Subclasses change
 * only what impact and completion do to the shared Target reference.
 */
using combat;
using Engine;
using Engine.audio;
using static Engine.ObjectManager;
using settings;
using System;
using utils;

namespace units
{
    public class DropPod : UnityEngine.MonoBehaviour
    {
        private UnityEngine.GameObject m_fallingFX;
        private UnityEngine.GameObject m_impactFX;
        private UnityEngine.GameObject m_impactTemplate;
        /// <summary>
        /// The creators set this right after AddComponent, and Start reads its position, so it must
        /// be assigned before the pod's first frame. The impact step reads it again, so it must
        /// still be non-null when the impact timer expires.
        /// </summary>
        protected UnityEngine.GameObject Target;

        /// <summary>
        /// Seconds to hold before falling begins. Among the creators in this file, only DropPodMech
        /// sets it; the others leave it at 0.
        /// </summary>
        public float InitialDelay;

        private bool m_startedFalling = false;
        /// <summary>
        /// Seconds from the end of the delay until impact. Update counts it down, and the frame it
        /// reaches zero triggers the impact step once.
        /// </summary>
        private float m_impactTimeout = 0.95f;
        /// <summary>
        /// Start adds the impact timeout to this. With the defaults it becomes 3.45, so OnComplete
        /// runs 2.5 s after impact, because both timers count down in the same frames.
        /// </summary>
        private float m_unpackTime = 2.5f;
        /// <summary>
        /// Starts true so that the first Update past the delay restarts the falling animation
        /// exactly once.
        /// </summary>
        private bool m_isDelayComplete = true;

        public static void CreateDropPod(UnityEngine.GameObject target)
        {
            UnityEngine.Object dropPodContainer = TemplateCache.getTemplate("structures:DropPods/Prefabs/DropPod3x3");
            // The pod spawns at the target's position with identity rotation, whatever the
            // target's own rotation is.
            UnityEngine.GameObject podContainerObject = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(dropPodContainer, target.transform.position, UnityEngine.Quaternion.identity);
            DropPod pod = podContainerObject.AddComponent<DropPod>();
            pod.Target = target;
        }


        // Use this for initialization
        void Start()
        {
            // The pod prefab must contain a transform whose name contains FallingFX. That effect
            // stays hidden until the delay ends.
            m_fallingFX = utils.UnityUtils.getTransformContainsName(gameObject, "FallingFX").gameObject;
            m_fallingFX.SetActive(false);
            m_impactTemplate = utils.TemplateCache.getTemplate("fx:prefabs/hitfx/DropPodHitFX");

            transform.position = Target.transform.position;
            m_unpackTime += m_impactTimeout;

            utils.UnityUtils.playAnimation(gameObject, "DropPodFalling", 0);
        }

        /// <summary>
        /// On impact, the target's mode is set to Pristine and the reference is dropped. The null
        /// check makes any later call do nothing.
        /// </summary>
        protected virtual void OnImpact()
        {
            if (Target != null)
            {
                m_fallingFX.SetActive(false);
                utils.UnityUtils.setMode(Target, "Pristine");

                Target = null;
            }
        }

        /// <summary>
        /// Starts the sinking animation and destroys the pod object 3.5 seconds later. The target
        /// is a separate object and is not destroyed here.
        /// </summary>
        protected virtual void OnComplete()
        {
            utils.UnityUtils.playAnimation(gameObject, "DropPodSinking", 0.25f);
            UnityEngine.Object.Destroy(gameObject, 3.5f);
        }

        void Update()
        {
            float deltaTime = GlobalTime.Instance.Delta;

            // The frame that takes the delay to or below zero still returns, so the overshoot is
            // dropped. For example, a 1.0 delay with 0.4 s frames returns on three frames and
            // starts falling on the fourth.
            if (InitialDelay > 0)
            {
                InitialDelay -= deltaTime;

                return;
            }

            // Runs only on the first frame past the delay, showing the effect that Start hid.
            if (!m_startedFalling)
            {
                m_startedFalling = !m_startedFalling;
                m_fallingFX.SetActive(true);
            }

            if (m_isDelayComplete == true)
            {
                m_isDelayComplete = false;

                utils.UnityUtils.stopAnimation(gameObject);
                utils.UnityUtils.playAnimation(gameObject, "DropPodFalling", 1f);
            }

            // Each countdown acts only on the frame it crosses zero. After that its guard stays
            // false, so impact and completion happen once each.
            if (m_impactTimeout > 0)
            {
                m_impactTimeout -= deltaTime;

                if (m_impactTimeout <= 0)
                {
                    Shake.addShake(UnityEngine.Vector3.zero, 0.3f,0.1f);

                    // The hit effect copies the target's position and rotation and is destroyed
                    // after 10 seconds, independently of the pod.
                    m_impactFX = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(m_impactTemplate, Target.transform.position, Target.transform.rotation);
                    UnityEngine.Object.Destroy(m_impactFX, 10.0f);

                    Engine.audio.AudioManager.Instance.queue("deployStructure"); 
                    
                    utils.UnityUtils.playAnimation(gameObject, "DropPodUnpackAnim", false);
                    // OnImpact comes last in this step because it may clear Target, which the
                    // effect spawn above reads.
                    OnImpact();
                }
            }

            // This timer has been counting since the delay ended, not since impact.
            if (m_unpackTime > 0)
            {
                m_unpackTime -= deltaTime;

                if (m_unpackTime <= 0)
                {
                    OnComplete();
                }
            }
        }
    }

    /// <summary>
    /// Pod variant for a mech. Creation also sets the start delay, and impact switches the target
    /// to the Deploy and then Idle animations and activates it. Completion does nothing, so this
    /// pod is neither sunk nor destroyed here.
    /// </summary>
    public class DropPodMech : DropPod
    {
        public static void CreateDropPod(UnityEngine.GameObject target, float delay)
        {
            UnityEngine.Object dropPodContainer = TemplateCache.getTemplate("structures:DropPods/Prefabs/DropPod3x3");
            UnityEngine.GameObject podContainerObject = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(dropPodContainer, target.transform.position, UnityEngine.Quaternion.identity);
            DropPodMech pod = podContainerObject.AddComponent<DropPodMech>();
            pod.Target = target;
            pod.InitialDelay = delay;
        }

        protected override void OnImpact()
        {
            // Unlike the base, Target is neither checked nor cleared here. It is read on the
            // single impact frame.
            int id = Target.GetInstanceID();

            units.states.StateDispatcher.setAnimation(id, MechAnimController.EMode.Deploy, true, true);
            units.states.StateDispatcher.setAnimation(id, MechAnimController.EMode.Idle, true, false);

            Target.SetActive(true);
        }

        protected override void OnComplete()
        {
        }
    }

    /// <summary>
    /// Pod variant that hides its target at creation and reactivates it at impact, without setting
    /// the Pristine mode. Completion uses the base sinking and destruction.
    /// </summary>
    public class DropPodObject : DropPod
    {
        public static void Create(UnityEngine.GameObject target)
        {
            UnityEngine.Object dropPodContainer = TemplateCache.getTemplate("structures:DropPods/Prefabs/DropPod3x3");
            UnityEngine.GameObject podContainerObject = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(dropPodContainer, target.transform.position, UnityEngine.Quaternion.identity);
            DropPodObject pod = podContainerObject.AddComponent<DropPodObject>();
            pod.Target = target;

            target.SetActive(false);
        }

        protected override void OnImpact()
        {
            if (Target != null)
            {
                Target.SetActive(true);
                Target = null;
            }
        }
    }
}
