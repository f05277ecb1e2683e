/*
 * Builds one use of a special ability for an owner unit from a shared SpecialAbilityTemplate
 * looked up by name. The constructor scales the template's cooldown, range, targets, timeouts and
 * damage by values ComponentUtils derives from the mech and the home player's data. After Targets
 * is set, execute() checks that there are targets, puts the owner's AI on a long cooldown and
 * applies any speed modifier. dispose() queues a DestroyUI event per target, sets the real
 * cooldown, removes the speed modifier and fires OnExit. Subclasses fill in the virtual hooks such
 * as update, hit, radius and cooldown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObjectManager = Engine.ObjectManager;
using Store = Engine.ObjectManager.Store;
using combat;
using utils;
using settings;
using UnityEngine;
using world;
using combat.replay;

namespace units
{	
	public class SpecialAbility
	{
        /// <summary>
        /// execute writes this to the owner's AI cooldown while the ability is active, and dispose
        /// later overwrites it with cooldown() or zero.
        /// </summary>
        public const float MAX_ABILITY_COOLDOWN = 10000.0f;
		public delegate void onExit();
		protected List<AbilityTarget> m_targets;
		protected SpecialAbilityTemplate m_template;
		private int m_owner = int.MinValue;
		protected Mech m_mech;
        protected string m_crit;
        private Modifiers m_modifiers;
        /// <summary>
        /// Cooldown that dispose applies: the tutorial setting, or the template cooldown times
        /// m_timeoutModifier.
        /// </summary>
        private float m_templateCooldown;
        /// <summary>
        /// Template range after component scaling, plus the owner store's radius.
        /// </summary>
        private float m_maxRangePlusRadius;
		private float m_targetingTimeout;
		private float m_pauseTimeout;
        /// <summary>
        /// Stays 1.0 in the tutorial; execute sets a score bit when it is at or below 0.1.
        /// </summary>
        private float m_timeoutModifier = 1.0f;
        protected float m_damageMultiplier = 1.0f;
        protected float m_damageAddition;
        private int m_maxTargets;
        /// <summary>
        /// Target count seen by execute; dispose gives the full cooldown only when this is above
        /// zero.
        /// </summary>
        protected int m_numStartingTargets;
        public bool Received;
		
		public SpecialAbilityTemplate Template
		{
			get { return m_template; }
		}
		
		public List<AbilityTarget> Targets
		{
			get	{ return m_targets; }
			set	{ m_targets = value; }
		}

        public int MaxTargets
        {
            get { return m_maxTargets; }
        }

        public onExit OnExit;
		
		public SpecialAbility(int owner, Mech mech, string template)
		{
            // The home player's mech data feeds every modifier below.
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);

            Received = false;

			m_owner = owner;
			m_template = SpecialAbilityTemplate.Templates[template];
			m_mech = mech;

			m_damageMultiplier = ComponentUtils.abilityDamageMultiplier(mech, player.MechData);
            m_damageAddition = ComponentUtils.abilityDamageAddition(mech, player.MechData);

			m_timeoutModifier = 1.0f;
			// default timeout is the value from the config
			m_targetingTimeout = m_template.TargetingTimeout;
			m_targetingTimeout *= ComponentUtils.abilityAbilityTargetingTimeMultiplier(mech, player.MechData);

            // Until tutorial step 1 is done, the fixed tutorial cooldown is used unscaled and
            // m_timeoutModifier stays 1.0.
            if (!player.TutorialData.isDone(1))
            {
                m_templateCooldown = ClientSettings.TutorialAbilityCooldown;
            }
            else
            {
                m_templateCooldown = m_template.Cooldown;
                // modify timeout with the player's skills
                m_timeoutModifier = ComponentUtils.abilityCooldownMultiplier(mech, player);
                // Example: template Cooldown 20 and a multiplier of 0.8 give 16.
                m_templateCooldown *= m_timeoutModifier;
            }

            float radius = ComponentUtils.abilityMaxRange(mech, m_template.MaxRange, player.MechData);
            Store store = ObjectManager.instance.getStore(owner);
            // Example: if abilityMaxRange returns 10 and the store radius is 1.5, the range is
            // 11.5.
            radius += store.radius;
            m_maxRangePlusRadius = radius;

            int maxTargets = m_template.MaxTargets;
            maxTargets += ComponentUtils.abilityMaxTargetsAddition(mech, player.MechData);
            m_maxTargets = maxTargets;

			m_pauseTimeout = ComponentUtils.abilityAbilityPauseTimeout(mech, m_template.PauseTimeout, player.MechData);

            m_modifiers = ComponentUtils.abilityModifiers(mech, player.MechData);

            m_crit = ComponentUtils.abilityCrit(mech, player.MechData, false);
		}
		
		public virtual DragSelector getSelector(Vector3 anchor)
		{
			return new ObjectDragSelector(m_owner, m_mech, anchor, m_template);
		}
		
		/// <summary>
		/// Returns true only when Targets is non-null and non-empty and the owner's store exists.
		/// </summary>
		public virtual bool execute()
		{
			// if no target is selected, do not execute
			if (m_targets != null)
			{
				// The count is recorded before the store check, so dispose still applies the
				// cooldown when targets existed but the store lookup failed.
				m_numStartingTargets = m_targets.Count;
				if (m_numStartingTargets > 0)
				{
					Store store = ObjectManager.instance.getStore(Owner);
					if (store != null)
					{
                        if(ClientSettings.ABILITY_BUTTON_DEBUG)
                        {
                            Logger.Crash("SpecialAbility execute m_owner=" + m_owner);
                        }
                        store.unitAi.AbilityCooldown = MAX_ABILITY_COOLDOWN;

                        // dispose removes the modifier under the same nonzero test, so the two
                        // checks must stay matched.
                        if (Template.SpeedMultiplier != 0.0f)
                            store.unitAi.addSpeedModifier(Template, true);

                        if (m_timeoutModifier <= 0.1f)
                        {
                            // Only bit 8 is ORed in, so other bits of UnitScore are kept.
                            CombatState.instance.UnitScore |= 8;
                        }
                        return true;
					}
				}
			}
			return false;
		}

        public virtual void replayEvent(DragSelector selector)
        {
            // Records the owner, the selector and whether player units are the selection set.
            CombatState.Replay.addEvent(new AbilityExecute(m_owner, selector, SelectPlayerUnits));
        }

        protected virtual bool SelectPlayerUnits
        {
            get
            {
                // The base ability does not select player units; subclasses can override.
                return false;
            }
        }

        public virtual bool ClearStartOnActivate
        {
            get
            {
                return true;
            }
        }
		
		// called when the ability is selected and displayed
		public void abilityIsOrWillBeCasted(bool radialTween)
		{
			// Nothing happens if the owner has no store.
			Store store = ObjectManager.instance.getStore(Owner);
			if (store != null)
				store.unitAi.StartedUseOfAbility(Owner, radialTween);
		}

        public void abilityCanceled()
        {
            if (ClientSettings.ABILITY_BUTTON_DEBUG)
            {
                Logger.Crash("SpecialAbility abilityCanceled m_owner=" + m_owner);
            }

            Store store = ObjectManager.instance.getStore(Owner);
            if (store != null)
                store.unitAi.CanceledUseOfAbility(Owner);
        }
		
		public void updateTargets()
		{
			// Queues the current list itself, not a copy, so later changes to m_targets are
			// visible to the event.
			if(m_targets != null)
				CombatInstance.EventQueue.addEvent(new UpdateTargets(m_targets));
		}

        public virtual bool update(float time)
        {
            // The base ability has no per-frame work and returns false.
            return false;
        }

        public virtual void dispose()
        {
            if(ClientSettings.ABILITY_BUTTON_DEBUG)
            {
                Logger.Crash("SpecialAbility dispose m_owner=" + m_owner);
            }

			if (m_targets != null)
			{
				// One DestroyUI event per target, then the list is nulled so updateTargets and a
				// second dispose see no targets.
				foreach (AbilityTarget t in m_targets)
				CombatInstance.EventQueue.addEvent(new DestroyUI(t.target));
				m_targets = null;
            }

			Store store = ObjectManager.instance.getStore(Owner);
			if (store != null)
			{
				// reset the ability cooldown
				store.unitAi.AbilityCooldown = m_numStartingTargets > 0 ? cooldown() : 0.0f;

				if (Template.SpeedMultiplier != 0.0f)
					store.unitAi.addSpeedModifier(Template, false);
			}

            // Runs last, after targets, cooldown and speed have been reset.
            if (OnExit != null)
                OnExit();
        }
		
		public virtual void hit(int targetId, Store targetStore)
		{
			if (CombatDispatcher.instance.OnSpecialAbilityHit != null)
				CombatDispatcher.instance.OnSpecialAbilityHit();
		}

        public virtual float DamageMultiplier(string targetTemplate)
        {
			// The template multiplier already includes the template's own Modifiers; the component
			// modifiers and m_damageMultiplier are then multiplied on top.
			float multiplier = Template.getDamageMultiplier(targetTemplate);
            if (m_modifiers != null)
            {
                multiplier *= m_modifiers.getModifier(targetTemplate, Modifiers.Type.Ability, true);
            }

            // Example: template 1.2, component modifier 1.5 and m_damageMultiplier 1.1 give 1.98.
            return multiplier * m_damageMultiplier;
        }

        public float DamageAddition()
        {
            return m_damageAddition;
        }

		public virtual float radius()
		{
			return 0.0f;
		}

        public virtual float radiusDamage()
        {
            return 0.0f;
        }
		
		public virtual float decalRadius()
		{
			return 1.0f;
		}

        protected virtual float cooldown()
        {
            // Subclasses can override to compute a different cooldown at dispose time.
            return m_templateCooldown;
        }

		public float MaxRangePlusRadius
		{
			get
			{
				return m_maxRangePlusRadius;
			}
		}

		public float TargetingTimeout
		{
			get
			{
				return m_targetingTimeout;
			}
		}

		public float PauseTimeout
		{
			get
			{
				return m_pauseTimeout;
			}
		}

        public virtual WeaponTemplate getWeapon()
        {
            return Template.getWeapon();
        }

        protected int Owner
        {
            get
            {
                return m_owner;
            }
        }

        public virtual string Tip
        {
            get
            {
                return m_template.Tip;
            }
        }

        protected virtual string AttachmentBone
        {
            get
            {
                return null;
            }
        }

        protected virtual string AttachmentTemplate
        {
            get
            {
                return null;
            }
        }
	}
}
