/*
 * Runs a shield special ability that puts shields on friendly units. The constructor spawns two
 * laser fire effects on the owner's "Shield_L" and "Shield_R" bones, tinted with a LUT index
 * worked out from the mech and home player data. When the base execute leaves targets in
 * m_targets, execute() adds the template's stats to the mech's bonus stats. It then sends one
 * ShieldInfo per still-existing target through CombatDispatcher.OnActivateShield, which
 * ShieldBehavior listens to. dispose() queues the effects for destruction before the base cleanup.
 */
using combat;
using UnityEngine;
using settings;
using Engine;
using world;
using utils;
using Event = combat.Event;

namespace units
{
    public class Shield : SpecialAbility
    {
        /// <summary>
        /// Carries shield stats from Shield.execute to ShieldBehavior through the dispatcher's
        /// untyped data argument; abilityShieldInfo also uses it to hold the mech's bonus values.
        /// </summary>
        public class ShieldInfo
        {
            public ArmorTemplate ArmorTemplate;
            public float HitPoints;
            public float Decay;
            public float DecayDelay;
            public int LUTIndex;
        }

        /// <summary>
        /// Cast with `as`, so it is null when the ability's template is some other type.
        /// </summary>
        private ShieldSpecialAbilityTemplate m_shieldTemplate;
        private GameObject[] m_fireFX;
        private int m_lutIndex;

        public Shield(GameObject owner, Mech mech, string template) : base(owner.GetInstanceID(), mech, template)
        {
            m_shieldTemplate = Template as ShieldSpecialAbilityTemplate;

            m_fireFX = new GameObject[2];

            string[] bones = { "Shield_L", "Shield_R" };

            UnityEngine.Object prefab = TemplateCache.getTemplate("fx:prefabs/firefx/LaserFireFX");
            Player home = Player.getPlayer(UserSerialization.ELocation.Home);
            // Computed once and used both for the fire effects' tint and, through
            // ShieldInfo.LUTIndex, for the tint of each target's shield visuals.
            m_lutIndex = ComponentUtils.LUTIndex(mech, home.MechData, 3);

            for (int i = 0; i < 2; i++)
            {
                m_fireFX[i] = (GameObject)GameObject.Instantiate(prefab);

                Transform bone = UnityUtils.getTransform(owner, bones[i]);
                m_fireFX[i].transform.parent = bone;
                // The localPosition set on the next line overrides this and centres the effect on
                // the bone.
                m_fireFX[i].transform.position = Vector3.zero;
                m_fireFX[i].transform.localPosition = Vector3.zero;
                m_fireFX[i].transform.localScale = Vector3.one * 3.0f;

                UnityUtils.SetLUT(m_fireFX[i], m_lutIndex);
            }
        }

        /// <summary>
        /// SelectPlayerUnits returning true makes the targets the player's own units rather than
        /// enemies.
        /// </summary>
        public override DragSelector getSelector(Vector3 anchor)
        {
            return new NearestPlayerObjectDragSelector(Owner, m_mech, anchor, m_template);
        }

        protected override bool SelectPlayerUnits
        {
            get
            {
                return true;
            }
        }

        public override void dispose()
        {
            for (int i = 0; i < 2; i++)
            {
                // Destruction is queued as combat events rather than done at once, and the array
                // is then released.
                CombatInstance.EventQueue.addEvent(new DestroyObject(m_fireFX[i]));
            }
            m_fireFX = null;

            base.dispose();
        }

        public override bool execute()
        {
            base.execute();

            // Returning false tells the caller that nothing was activated because no target was
            // picked.
            if(m_targets.Count > 0)
            {
                Player home = Player.getPlayer(UserSerialization.ELocation.Home);
                ShieldInfo shieldInfo = new ShieldInfo();

                ComponentUtils.abilityShieldInfo(m_mech, home.MechData, shieldInfo);

                // Each stat is the template base plus the mech bonus; for example, 100 template
                // hit points plus a 20 bonus gives a 120-point shield.
                float hp = m_shieldTemplate.HitPoints;
                hp += shieldInfo.HitPoints;

                float decay = m_shieldTemplate.Decay;
                decay += shieldInfo.Decay;

                float decayDelay = m_shieldTemplate.DecayDelay;
                decayDelay += shieldInfo.DecayDelay;

                foreach (AbilityTarget tgt in m_targets)
                {
                    ObjectManager.Entry entry = ObjectManager.instance.getEntry(tgt.objId);
                    // Targets whose object entry has gone, for example destroyed units, are
                    // skipped silently.
                    if (entry != null)
                    {
                        // Each target gets its own ShieldInfo instance, so no two ShieldBehaviors
                        // share one object.
                        ShieldInfo info = new ShieldInfo();
                        info.HitPoints = hp;
                        info.Decay = decay;
                        info.DecayDelay = decayDelay;
                        info.ArmorTemplate = shieldInfo.ArmorTemplate;
                        info.LUTIndex = m_lutIndex;
                        CombatDispatcher.instance.OnActivateShield(tgt.objId, info);
                    }
                }

                return true;
            }

            return false;
        }

        public override bool update(float time)
        {
            return true;
        }

        public override string Tip
        {
            get
            {
                // An ability that can hit more than one target swaps in the multi-target tip text.
                if (MaxTargets > 1)
                    return "specialAbilities:Shield_02_tip";

                return base.Tip;
            }
        }
    }
}
