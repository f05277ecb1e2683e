/*
 * Runs one weapon's firing cycle: it builds the weapon's models and firing bones, advances a stage
 * machine on each update tick, and turns shoot calls into queued combat events for projectiles,
 * effects, sounds and damage. A weapon moves from Ready to PreShot when shoot is first called,
 * then update moves it to Shot once the pre-shot delay runs out. While in Shot, update counts down
 * the clip, projectile and damage timers, and shoot acts on them. When a damage tick is due, the
 * shot is ended and the weapon goes back to Ready, or into Reload or RackReload when a clip or
 * rack is spent. Damage goes through getDamage and can hit one target, everything in a circle or
 * arc, or everything along a pass-through line.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using settings;
using units;
using units.states;
using Object = UnityEngine.Object;
using static Engine.ObjectManager;
using ObjectManager = Engine.ObjectManager;
using pathing;
using utils;
using world;

namespace combat
{
    public class Weapon
    {
        /// <summary>
        /// Result of one shoot call. None means nothing happened, Tracer means a projectile visual
        /// was queued, and Shot means damage was applied this call.
        /// </summary>
        public enum ShotResult
        {
            None,
            Tracer,
            Shot,
        }

        /// <summary>
        /// Settings for this weapon. Every timer, damage and effect value is read from here.
        /// </summary>
        private WeaponTemplate m_template;
        /// <summary>
        /// Model instances attached to the owner's hands. This stays null when the template has no
        /// Model, and update and rotateTo depend on that.
        /// </summary>
        private GameObject[] m_objects;
        /// <summary>
        /// Firing points in the order they were found: the owner's bones first, then each model
        /// instance's bones, then the turret FX bone. m_currentFiringBone indexes into this list.
        /// </summary>
        private List<FiringFX> m_firingFx;
        /// <summary>
        /// Crit name set for this weapon. When it is not empty it overrides the template's Crit in
        /// getDamage.
        /// </summary>
        private string m_crit;
        private int m_currentFiringBone = 0;

        /// <summary>
        /// Stage of the fire cycle. Each block in update only advances the stage it checks.
        /// </summary>
        protected enum EStage
        {
            Reload,
            Ready,
            PreShot,
            Shot,
            RackReload,
        };

        protected EStage m_stage = EStage.Ready;
        /// <summary>
        /// Delay counted down in the Shot stage before any other shot timer moves. It is refilled
        /// only when a reload finishes, so it applies once per clip or rack, not once per shot.
        /// </summary>
        private float m_preClipTimeout = 0f;
        private float m_projectileTimeout = 0;
        private float m_preShotFxTimeout = 0;
        private float m_additionalRange = 0;
        private float m_additionalDamage = 0;
        private float m_reloadTimeout = 0;
        private float m_rackReloadTimeout = 0;
        private float m_additionalAutoReload = 0;
        private float m_weaponSpeed = 1f;
        private float m_weaponRotation = 0f;
        private settings.MechTemplate m_mechTemplate = null;
        private SpecialAbilityTemplate m_abilityTemplate = null;
        private ComponentTemplate m_componentTemplate = null;
        private float m_lastRotation = 0;
        /// <summary>
        /// Shots fired from the current clip; updateShots compares it with ClipSize.
        /// </summary>
        private int m_shots = 0;
        /// <summary>
        /// Clips emptied in the current rack; reload compares it with RackSize.
        /// </summary>
        private int m_rackShots = 0;
        private int m_lutIndex;
        /// <summary>
        /// Target id that the next replayed critical hit must match. getDamage sets it back to 0
        /// once it is used.
        /// </summary>
        private int m_criticalHitTarget = 0;
        protected int m_ownerId = 0;
        protected float m_preShootTimeout = 0;
        protected float m_damageTimeout = 0;

        /// <summary>
        /// One firing point: the FX bone that shots come from, the barrel that recoils, and the
        /// barrel's rest position to recoil from.
        /// </summary>
        protected class FiringFX
        {
            public Transform FX;
            public Transform Barrel;
            public Vector3 OriginalBarrelPosition;
        }

        public Weapon(GameObject owner, string template, world.Mech mech)
            : this(owner, WeaponTemplate.Templates[template], mech)
        {
        }

        /// <summary>
        /// Initial timeouts are read while m_weaponSpeed is still 1, so they equal the raw template
        /// values. A WeaponSpeed set later only affects timers that are refilled after that.
        /// </summary>
        public Weapon(GameObject owner, WeaponTemplate template, world.Mech mech)
        {
            m_ownerId = owner.GetInstanceID();
            m_firingFx = new List<FiringFX>();
            m_template = template;
            m_mechTemplate = (mech == null) ? null : mech.Template;
            m_reloadTimeout = getReloadTime();
            m_rackReloadTimeout = getRackReloadTime();
            m_preShootTimeout = m_template.PreShotTime;
            m_damageTimeout = getShotTime();
            m_preShotFxTimeout = m_template.PreShotFXTime;
            m_projectileTimeout = getProjectileTime();
            m_preClipTimeout = m_template.PreClipTime;
            m_criticalHitTarget = 0;
            // Adds the owner's own firing bones before createObjects adds the bones of each weapon
            // model, which fixes the order of m_firingFx.
            addFiringBones(owner);
            createObjects(owner, mech);
            
            // A turret FX bone on the owner is appended last as an extra firing point. It uses the
            // owner's "Barrel" transform for recoil, if there is one.
            var fx = owner.getTransform("Bone_Turret_FX");
            if (fx != null)
            {
                FiringFX barrel = new FiringFX();
                barrel.FX = fx;
                barrel.Barrel = owner.getTransform("Barrel");
                barrel.OriginalBarrelPosition = barrel.Barrel == null ? Vector3.zero : barrel.Barrel.localPosition;
                m_firingFx.Add(barrel);
            }
        }

        public static Weapon Create(GameObject owner, string templateName)
        {
            return Create(owner, templateName, null, null);
        }

        /// <summary>
        /// Factory that picks the subclass from the template's Type string, and falls back to
        /// windup or plain weapons. The component template is assigned after construction, so
        /// constructors cannot see it.
        /// </summary>
        public static Weapon Create(GameObject owner, string templateName, settings.ComponentTemplate componentTemplate, world.Mech mech)
        {
            if (!WeaponTemplate.Templates.ContainsKey(templateName))
            {
                // If Logger.Crash returns, the dictionary indexer on the next lookup throws for
                // the missing key.
                Logger.Crash("weapon " + templateName + " not found");
            }
            Weapon result = null;
            WeaponTemplate template = WeaponTemplate.Templates[templateName];
            if (template.Type == "Beam")
            {
                result = new Beam(owner, templateName);
            }
            else if (template.Type == "Laser")
            {
                result = new LaserWeapon(owner, templateName, mech);
            }
            else if (template.Type == "Rail")
            {
                result = new RailWeapon(owner, templateName, mech, template.LUTIndex);
            }
            else if (template.Type == "Missile")
            {
                result = new MissileLauncher(owner, templateName);
            }
            else if (template.Type == "DisableBeam")
            {
                result = new DisableBeam(owner, templateName);
            }
            else if (template.Windup != 0)
            {
                result = new ChainWeapon(owner, templateName, mech);
            }
            else
            {
                result = new Weapon(owner, templateName, mech);
            }
            result.m_componentTemplate = componentTemplate;
            return result;
        }

        /// <summary>
        /// Destroys the model instances and drops the firing points. After this, getFiringBone only
        /// logs and returns null.
        /// </summary>
        public virtual void dispose()
        {
            if (m_objects != null)
            {
                foreach (GameObject obj in m_objects)
                {
                    Object.Destroy(obj);
                }
                m_objects = null;
            }
            m_firingFx = null;
        }

        public virtual void combatComplete()
        {
        }

        /// <summary>
        /// Weapons flagged NoSwitchWhenShooting refuse a new target while in PreShot or Shot. They
        /// allow it again once they are back in Ready or reloading.
        /// </summary>
        public bool canRetarget()
        {
            if (m_template.NoSwitchWhenShooting)
            {
                if ((m_stage == EStage.PreShot) ||
                    (m_stage == EStage.Shot))
                {
                    return false;
                }
            }
            return true;
        }

        public WeaponTemplate Template
        {
            get { return m_template; }
        }

        public MechTemplate MechTemplate
        {
            set { m_mechTemplate = value; }
        }

        /// <summary>
        /// AdditionalRange extends both this and getRadius by the same amount.
        /// </summary>
        public virtual float getMaxRange()
        {
            float maxRange = Template.MaxRange;
            maxRange += m_additionalRange;
            return maxRange;
        }

        public float getRadius()
        {
            float radius = Template.Radius;
            radius += m_additionalRange;
            return radius;
        }

        public virtual int getTarget()
        {
            return 0;
        }

        /// <summary>
        /// Returns 0 when the template has no auto reload. If the configured time plus the bonus
        /// sums to exactly 0, for example 2 plus -2, it returns 0.001 so the result still differs
        /// from the disabled value.
        /// </summary>
        public float getAutoReloadTime()
        {
            if (Template.AutoReloadTime != 0)
            {
                float autoReloadTime = Template.AutoReloadTime;
                autoReloadTime += m_additionalAutoReload;
                return (autoReloadTime != 0f) ? autoReloadTime : 0.001f;
            }
            return 0f;
        }

        /// <summary>
        /// Template time scaled by WeaponSpeed, so a speed of 0.5 turns a 0.4 s shot time into 0.2
        /// s. The three getters below scale the same way.
        /// </summary>
        public float getShotTime()
        {
            float time = Template.ShotTime;
            time *= m_weaponSpeed;
            return time;
        }

        public float getProjectileTime()
        {
            float time = Template.ProjectileTime;
            time *= m_weaponSpeed;
            return time;
        }

        public float getReloadTime()
        {
            float time = Template.ReloadTime;
            time *= m_weaponSpeed;
            return time;
        }

        public float getRackReloadTime()
        {
            float time = Template.RackReloadTime;
            time *= m_weaponSpeed;
            return time;
        }

        public float AdditionalRange { set { m_additionalRange = value; } }
        public float AdditionalAutoReload { set { m_additionalAutoReload = value; } }
        public float AdditionalDamage { set { m_additionalDamage = value; } }
        public float WeaponSpeed { set { m_weaponSpeed = value; } }
        public string Critical { set { m_crit = value; } }

        public Transform currentFiringBone()
        {
            return getFiringBone(m_currentFiringBone);
        }

        /// <summary>
        /// An index past the end is logged and replaced with 0. With an empty list, element 0 does
        /// not exist and the List indexer throws.
        /// </summary>
        public Transform getFiringBone(int index)
        {
            if (m_firingFx == null)
            {
                Logger.Crash("null m_firingFx in weapon=" + m_template.Id);
                return null;
            }
            if (index >= m_firingFx.Count)
            {
                Logger.Crash("index out of range " + index + " " + m_firingFx.Count);
                index = 0;
            }
            return m_firingFx[index].FX;
        }

        public GameObject[] Objects
        {
            get { return m_objects; }
        }

        public SpecialAbilityTemplate AbilityTemplate
        {
            set { m_abilityTemplate = value; }
        }

        public void criticalHit(int target)
        {
            m_criticalHitTarget = target;
        }

        /// <summary>
        /// Starts a reload only if at least one shot has been fired from the current clip. A full
        /// clip does not reload.
        /// </summary>
        public void autoReload()
        {
            if (m_shots > 0)
            {
                m_stage = reload();
            }
        }
    
        /// <summary>
        /// Empties the clip and picks the next stage. With RackSize 3, the first two reloads return
        /// RackReload without an animation, and the third plays the reload animation and returns
        /// the full Reload. The ReloadSFX is only queued for weapons without racks.
        /// </summary>
        private EStage reload()
        {
            m_shots = 0;
            if (m_template.RackSize > 0)
            {
                ++m_rackShots;
                if (m_rackShots >= m_template.RackSize)
                {
                    m_rackShots = 0;
                    StateDispatcher.setAnimation(m_ownerId, MechAnimController.EMode.Reload, true, getReloadTime());
                    return EStage.Reload;
                }
                else
                {
                    return EStage.RackReload;
                }
            }
            StateDispatcher.setAnimation(m_ownerId, MechAnimController.EMode.Reload, true, getReloadTime());
            if (Template.ReloadSFX != null)
            {
                CombatInstance.EventQueue.addEvent(new PlaySound(Template.ReloadSFX, m_ownerId));
            }
            return EStage.Reload;
        }

        /// <summary>
        /// The stage blocks use separate ifs rather than else-ifs, so a stage entered in one block
        /// is handled by the next block in the same tick. For example, PreShot becomes Shot and its
        /// timers start counting down at once, and a finished reload becomes Ready and the model
        /// starts rotating back.
        /// </summary>
        public  virtual void update(float time)
        {
            if (m_stage == EStage.RackReload)
            {
                if (m_rackReloadTimeout > 0)
                {
                    m_rackReloadTimeout -= time;
                }
                if (m_rackReloadTimeout <= 0f)
                {
                    // addTime carries the overshoot forward. If the timeout ended at -0.1 and the
                    // rack reload time is 2, the next rack reload starts at 1.9.
                    m_rackReloadTimeout = addTime(m_rackReloadTimeout, getRackReloadTime());
                    m_preClipTimeout = m_template.PreClipTime;
                    m_stage = EStage.Ready;
                }
            }
            if (m_stage == EStage.Reload)
            {
                if (m_reloadTimeout > 0)
                {
                    m_reloadTimeout -= time;
                }
                if (m_reloadTimeout <= 0f)
                {
                    m_reloadTimeout = addTime(m_reloadTimeout, getReloadTime());
                    m_preClipTimeout = m_template.PreClipTime;
                    m_stage = EStage.Ready;
                }
            }
            if (m_stage == EStage.PreShot)
            {
                if (m_preShootTimeout > 0)
                {
                    m_preShootTimeout -= time;
                }
                if (m_preShootTimeout <= 0)
                {
                    // Starts the next pre-shot delay from the carried overshoot before entering
                    // Shot, then calls the subclass hook.
                    m_preShootTimeout = addTime(m_preShootTimeout, m_template.PreShotTime);
                    m_stage = EStage.Shot;
                    startShot();
                }
            }
            if (m_stage == EStage.Shot)
            {
                // The damage, pre-shot FX and projectile timers stay frozen until the pre-clip
                // delay reaches zero.
                if (m_preClipTimeout > 0)
                {
                    m_preClipTimeout -= time;
                }
                else
                {
                    if (m_damageTimeout > 0)
                    {
                        m_damageTimeout -= time;
                    }
                    if (m_preShotFxTimeout > 0)
                    {
                        m_preShotFxTimeout -= time;
                    }
                    if (m_projectileTimeout > 0)
                    {
                        m_projectileTimeout -= time;
                    }
                }
            }
            // While idle, a mech-mounted model turns back to a yaw of 0 at up to 40 degrees per
            // call.
            if (m_stage == EStage.Ready &&
                m_objects != null &&
                m_mechTemplate != null)
            {
                rotateTo(m_objects[0], 0f, 40f);
            }
        }

        /// <summary>
        /// Aims the first model toward a point only when the point is well in front of the owner:
        /// the flattened dot product must exceed 0.7, which is about 45.6 degrees. The yaw used is
        /// half the angle, capped at 20. A point 30 degrees off gives a dot of 0.866, acos gives
        /// 30, halving gives 15, and the model turns to -15.
        /// </summary>
        public void rotateTo(Vector3 position, Engine.ObjectManager.Store store)
        {
            GameObject weapon = m_objects[0];
            Vector3 direction = position;
            direction -= weapon.transform.position;
            direction.y = 0;
            direction.Normalize();
            float d = Vector3.Dot(direction, store.forward);
            if (d > 0.7f)
            {
                // This clamp keeps Acos defined if rounding pushes the dot product slightly above
                // 1.
                d = Mathf.Clamp(d, -1f, 1f);
                d = Mathf.Acos(d);
                d *= Mathf.Rad2Deg;
                d *= 0.5f;
                d = Mathf.Clamp(d, -20f, 20f);
                rotateTo(weapon, -d, 40f);
            }
        }

        /// <summary>
        /// Combines the fixed pitch with the requested yaw, and moves at most speed degrees toward
        /// that rotation. A repeated request for the same angle is skipped, so only a new angle
        /// moves the model.
        /// </summary>
        private void rotateTo(GameObject weapon, float angle, float speed)
        {
            if (angle != m_lastRotation)
            {
                Quaternion value = Quaternion.Euler(m_weaponRotation, 0f, 0f);
                value *= Quaternion.Euler(0f, angle, 0f);
                weapon.transform.localRotation = Quaternion.RotateTowards(weapon.transform.localRotation, value, speed);
                m_lastRotation = angle;
            }
        }

        public virtual void displayUpdate(float time)
        {
        }

        /// <summary>
        /// Used against a unit target. Projectile visuals and damage run on separate timers, so one
        /// call can return Tracer, Shot, or None. Shot overrides Tracer when both fire in the same
        /// call.
        /// </summary>
        public  virtual ShotResult shoot(int targetId)
        {
            ShotResult result = ShotResult.None;
            if (updateShooting(m_template))
            {
                // A pass-through projectile is aimed at a point on the owner-to-target line at
                // full range, not at the target itself, so the visual carries on past the target.
                if (m_template.PassThrough != null)
                {
                    Store ownerStore = ObjectManager.instance.getStore(m_ownerId);
                    if (ownerStore != null)
                    {
                        Store targetStore = ObjectManager.instance.getStore(targetId);
                        if (targetStore != null)
                        {
                            Vector3 target = targetStore.position;
                            target -= ownerStore.position;
                            target.Normalize();
                            target = target * getMaxRange();
                            target += ownerStore.position;
                            CombatInstance.EventQueue.addEvent(new CreateProjectile(m_ownerId, target, m_template));
                        }
                    }
                }
                else
                {
                    CombatInstance.EventQueue.addEvent(new CreateProjectile(m_ownerId, targetId, m_template));
                }
                addRecoil();
                result = ShotResult.Tracer;
            }
            // A negative timeout means the pre-shot FX timer expired this cycle. Setting it to 0
            // queues the FX only once, until resetShotTimes refills it.
            if (m_preShotFxTimeout < 0f)
            {
                m_preShotFxTimeout = 0;
                if (m_template.PreShotFX != null)
                {
                    CombatInstance.EventQueue.addEvent(new CreatePreShotFX(m_template.PreShotFX, this));
                }
            }
            // This check does not look at the stage. The damage timer only moves in the Shot
            // stage, so it reaches zero there unless it started at or below zero.
            if (m_damageTimeout <= 0f)
            {
                doDamage(targetId);
                endShot();
                result = ShotResult.Shot;
            }
            return result;
        }

        virtual protected void startShot()
        {
        }

        virtual protected void stopShot()
        {
        }

        /// <summary>
        /// Refills the shot timers, lets the subclass stop its effects, then counts the shot toward
        /// the clip, which may start a reload.
        /// </summary>
        private void endShot()
        {
            resetShotTimes();
            stopShot();
            m_stage = updateShots();
        }

        /// <summary>
        /// A normal end adds one shot time to the damage timer and keeps the overshoot. For shot
        /// times of 0.2 s or less it also takes off 1/60 s: 0.1 added to -0.02 gives 0.08, then
        /// 0.0633. A halt instead restores the full template values and drops any carried time.
        /// </summary>
        private void resetShotTimes(bool halt = false)
        {
            if (halt)
            {
                m_damageTimeout = getShotTime();
                m_projectileTimeout = getProjectileTime();
                m_preShootTimeout = m_template.PreShotTime;
            }
            else
            {
                float time = getShotTime();
                m_damageTimeout = addTime(m_damageTimeout, time);
                if (time <= .2f) 
                {
                    m_damageTimeout -= 1f / 60f;
                }
            }
            m_preShotFxTimeout = m_template.PreShotFXTime;
        }

        /// <summary>
        /// Templates with a Radius deal area damage. Otherwise the target takes direct damage and
        /// then any pass-through damage behind it.
        /// </summary>
        virtual protected void doDamage(int targetId)
        {
            if (Template.Radius != 0)
            {
                Store ownerStore = ObjectManager.instance.getStore(m_ownerId);
                if (ownerStore != null)
                {
                    Store targetStore = ObjectManager.instance.getStore(targetId);
                    if (targetStore != null)
                    {
                        // The flag is true for player-controlled or decoy targets. It is passed on
                        // as the side filter for the area query.
                        bool playerTargets = targetStore.unitAi is PlayerControlledAI || targetStore.unitAi.isDecoy();
                        Vector3 position = targetStore.position;
                        // Cone weapons, those with a nonzero Angle, hit immediately with a travel
                        // time of 0. Other area weapons wait for the projectile's travel time from
                        // the owner to the target.
                        float projetileTravelTime = (Template.Angle == 0f) ? m_template.travelTime(ownerStore.position, position) : 0f;
                        fireAtPosition(ownerStore, position, projetileTravelTime, playerTargets);
                    }
                }
            }
            else
            {
                var targetStore = ObjectManager.instance.getStore(targetId);
                if (targetStore != null)
                {
                    doDamageToTarget(targetId, false, false, targetStore, 1.0f);
                    doPassThroughDamage(targetId, targetStore);
                }
            }
        }

        /// <summary>
        /// Ground-targeted variant. A projectile is only queued when the template has no FireFX,
        /// and area damage always uses the player-target filter.
        /// </summary>
        public  virtual ShotResult shoot(Vector3 position)
        {
            ShotResult result = ShotResult.None;
            if (updateShooting(m_template))
            {
                if (m_template.FireFX == null)
                {
                    CombatInstance.EventQueue.addEvent(new CreateProjectile(m_ownerId, position, m_template));
                    addRecoil();
                }
                result = ShotResult.Tracer;
            }
            if (m_preShotFxTimeout < 0f)
            {
                m_preShotFxTimeout = 0;
                if (m_template.PreShotFX != null)
                {
                    CombatInstance.EventQueue.addEvent(new CreatePreShotFX(m_template.PreShotFX, this));
                }
            }
            if (m_damageTimeout <= 0f)
            {
                Store ownerStore = ObjectManager.instance.getStore(m_ownerId);
                if (ownerStore != null)
                {
                    float projectileTravelTime = m_template.travelTime(ownerStore.position, position);
                    fireAtPosition(ownerStore, position, projectileTravelTime, true);
                    CombatInstance.EventQueue.addEvent(new CombatEvent(m_ownerId, "artilleryProjectileHit"), projectileTravelTime);
                    CombatInstance.EventQueue.addEvent(new CombatEvent(m_ownerId, "artilleryProjectileComplete"), projectileTravelTime);
                    // create a visual effect at estimated hit time
                    float hitTime = projectileTravelTime - .25f;
                    if (m_template.VisualHitFX != null)
                    {
                        CombatInstance.EventQueue.addEvent(new CreateObject(m_template.VisualHitFX, null, position, Quaternion.LookRotation(position - ownerStore.position), m_template.LUTIndex), hitTime);
                    }
                    if (m_template.HitSFX != null)
                    {
                        CombatInstance.EventQueue.addEvent(new PlaySound(m_template.HitSFX, m_ownerId), hitTime);
                    }
                }
                endShot();
                result = ShotResult.Shot;
            }
            return result;
        }

        public virtual void stop()
        {
        }

        /// <summary>
        /// Cancels a shot in progress and goes back to Ready with fresh timers. Clip and rack
        /// counts are kept, so a halted weapon does not regain ammo.
        /// </summary>
        public virtual void halt()
        {
            if (m_stage == EStage.Shot ||
                m_stage == EStage.PreShot)
            {
                m_stage = EStage.Ready;
                resetShotTimes(true);
            }
        }

        /// <summary>
        /// With a travel time of zero the area damage is applied now. Otherwise the weapon executer
        /// is handed this weapon and the delay, to apply it later.
        /// </summary>
        private void fireAtPosition(Store ownerStore, Vector3 position, float projectileTravelTime, bool playerTarget)
        {
            if (projectileTravelTime == 0f)
            {
                doDamageInRadius(position, ownerStore, playerTarget);
            }
            else
            {
                CombatInstance.AIProcess.WeaponExecuter.fireAtPosition(this, position, playerTarget, projectileTravelTime);
            }
        }

        /// <summary>
        /// Weapons with ClipSize 0 or less never reload from firing. With ClipSize 4, the fourth
        /// shot resets the count and calls reload.
        /// </summary>
        private EStage updateShots()
        {
            if (m_template.ClipSize > 0)
            {
                ++m_shots;
                // add to shot
                if (m_shots >= m_template.ClipSize)
                {
                    m_shots = 0;
                    return reload();
                }
            }
            return Weapon.EStage.Ready;
        }

        /// <summary>
        /// A cone (nonzero Angle) is centred on the owner, faces its flattened forward, and reaches
        /// the radius plus the owner's own radius. A nonzero Angle ignores the position passed in.
        /// Any other weapon queries a circle around the given position.
        /// </summary>
        public void doDamageInRadius(Vector3 position, Store ownerStore, bool playerTargets)
        {
            float radius = getRadius();
            List<int> targetsHit;
            if (m_template.Angle != 0)
            {
                position = ownerStore.position;
                Vector3 forward = ownerStore.forward;
                forward.y = 0f;
                forward.Normalize();
                targetsHit = ObjectManager.instance.getObjectsInArc(position, radius + ownerStore.radius, forward, m_template.Angle, playerTargets);
            }
            else
            {
                targetsHit = ObjectManager.instance.getObjectsInCircle(position, radius, playerTargets);
            }
            foreach (int i in targetsHit)
            {
                var targetStore = ObjectManager.instance.getStore(i);
                if (targetStore != null && !isHidden(position, i, targetStore))
                {
                    // The vector points from the target to the blast centre. It is used for
                    // falloff here and to place the hit FX on the target's near side.
                    Vector3 vector = position;
                    vector -= targetStore.position;
                    float dist = vector.magnitude;
                    // Falloff is measured to the target's edge. With radius 10, Rolloff 0.5 and a
                    // target of radius 1 whose centre is 6 away, the distance is 5, t is 0.5, and
                    // the multiplier is 0.75. A target whose edge overlaps the centre gets the
                    // full multiplier of 1.
                    dist -= targetStore.radius;
                    float t = Mathf.Clamp01(dist/radius);
                    t = Mathf.Lerp(1.0f, m_template.Rolloff, t);
                    doDamageToTarget(i, true, false, targetStore, t);
                    doAoEFX(targetStore, vector);
                }
            }
        }

        /// <summary>
        /// Only targets whose template is a wall can be shielded, and only for weapons with a
        /// LOSBlockAngle. If the direct line of sight is blocked, a second point chosen by
        /// getPerpendicularLOSPosition is tested. The target still counts as hit if that point is
        /// visible.
        /// </summary>
        private bool isHidden(Vector3 position, int id, Store store)
        {
            if (m_template.LOSBlockAngle != 0 && ObjectTemplate.Templates.ContainsKey(store.unitAi.Template.Id))
            {
                var target = ObjectTemplate.Templates[store.unitAi.Template.Id];
                if (target.isWall())
                {
                    var from = new Vector2(position.x, position.z);
                    var to = new Vector2(store.position.x, store.position.z);
                    bool large = store.unitAi.Large;
                    if (!PathManager.Instance.LOS(from, to, 0, id, false, false, large))
                    {
                        if (PathManager.Instance.getPerpendicularLOSPosition(from, ref to, id, m_template.LOSBlockAngle) &&
                            PathManager.Instance.LOS(from, to, 0, id, false, false, large))
                        {
                            return false;
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only the health damage goes through getDamage and the tutorial multiplier. The shield
        /// amount is the template's ShieldDamage times the area or pass-through multiplier.
        /// </summary>
        private void doDamageToTarget(int targetId, bool aoe, bool passThrough, Store targetStore, float multiplier)
        {
            Store ownerStore = ObjectManager.instance.getStore(m_ownerId);
            if (ownerStore != null)
            {
                float damage = getDamage(targetId, aoe, ownerStore, targetStore);
                damage *= multiplier;
                damage *= Tutorial.getDamageMultiplier(ownerStore.unitAi.Template.Id);
                var doDamage = new DoDamage(m_ownerId, targetId, damage, null);
                doDamage.Shieldamount = Template.ShieldDamage * multiplier;
                CombatInstance.EventQueue.addEvent(doDamage);
                // if we hit a non-AoE target show efx at the target. for AoE target doDamageInRadius will already create the efx
                if (passThrough && m_template.AoEFX != null)
                {
                    Vector3 onBorder = ownerStore.position;
                    onBorder -= targetStore.position;
                    doAoEFX(targetStore, onBorder);
                }
            }
        }

        /// <summary>
        /// Places the FX on the target's side facing the source, half the smaller horizontal bound
        /// out from its centre and at the bounds' centre height, facing inward. For bounds of 4 by
        /// 2 it sits 1 unit toward the source. A zero vector leaves it at the target's position
        /// with no rotation.
        /// </summary>
        private void doAoEFX(Engine.ObjectManager.Store store, Vector3 rayToSource)
        {
            if (m_template.AoEFX != null)
            {
                Quaternion rotation = Quaternion.identity;
                Vector3 onBorder = store.position;
                if (rayToSource.magnitude != 0f)
                {
                    float minDim = Mathf.Min(store.unitAi.Bounds.x, store.unitAi.Bounds.z);
                    rayToSource.Normalize();
                    rayToSource = rayToSource*(minDim * .5f);
                    onBorder += rayToSource;
                    onBorder.y = store.unitAi.BoundsCenter.y;
                    rotation = Quaternion.LookRotation(-rayToSource, Vector3.up);
                }
                CombatInstance.EventQueue.addEvent(new CreateFXLUT(m_template.AoEFX, onBorder, rotation, m_template.LUTIndex));
            }
        }

        /// <summary>
        /// Checks whether the target lies within half the aim angle of the owner's flattened
        /// forward. The dot product is clamped to at least 0, so a target behind the owner reads as
        /// 90 degrees. An aim angle of 180 degrees or more therefore accepts every direction.
        /// </summary>
        public virtual bool inAngle(Store ownerStore, Store targetStore)
        {
            Vector3 direction = targetStore.position;
            direction -= ownerStore.position;
            direction.y = 0f;
            direction.Normalize();
            Vector3 forward = ownerStore.forward;
            forward.y = 0f;
            forward.Normalize();
            float f2 = Mathf.Clamp(Vector3.Dot(direction, forward), 0f, 1f);
            float f3 = Mathf.Acos(f2);
            if ((double)f3 <= (double)(m_template.AimAngleRadians * 0.5f))
            {
                return true;
            }
            return false;
        }

        protected List<FiringFX> FiringFXList
        {
            get { return m_firingFx; }
        }

        /// <summary>
        /// The order matters: base damage, then the flat additions, then the ability and component
        /// multipliers, then the crit, then the target's modifier against the owner's type. For
        /// example, 10 + 2 additional + 3 mech bonus = 15, and an ability multiplier of 1.2 makes
        /// it 18 before the crit.
        /// </summary>
        private float getDamage(int targetId, bool aoe, Store ownerStore, Store targetStore)
        {
            string targetType = targetStore.unitAi.Template.Id;
            float damage = m_template.Damage;
            damage += m_additionalDamage;

            if (m_mechTemplate != null)
            {
                damage += m_mechTemplate.BonusDamageAddition;
            }
            if (m_abilityTemplate != null)
            {
                damage *= m_abilityTemplate.getDamageMultiplier(targetType);
            }
            if (m_componentTemplate != null)
            {
                damage *= m_componentTemplate.getDamageMultiplier(targetType, settings.Modifiers.Type.Weapon);
            }
            string crit = null;
            if (!String.IsNullOrEmpty(m_crit))
            {
                crit = m_crit;
            }
            else if (!String.IsNullOrEmpty(m_template.Crit))
            {
                crit = m_template.Crit;
            }
            if (crit != null)
            {
                float mod = 1;
                // In a replay the crit is not rolled again. It applies only to the target recorded
                // through criticalHit, and only once. Any multiplier other than 1 also queues a
                // CriticalHit event.
                if (CombatState.Mode == CombatState.EMode.Replay)
                {
                    if (targetId == m_criticalHitTarget)
                    {
                        m_criticalHitTarget = 0;
                        mod = CritTemplate.getDamageMultiplier(crit, targetType);
                    }
                }
                else
                {
                    mod = CritTemplate.calcDamageMultiplier(crit, targetType);
                }
                if (mod != 1f)
                {
                    damage *= mod;
                    CombatInstance.EventQueue.addEvent(new CriticalHit(m_ownerId, targetId));
                }
            }
            if (ownerStore != null)
            {
                float targetTypeModifier = targetStore.unitAi.damageMultiplier(ownerStore.unitAi.Template.Id);
                damage *= targetTypeModifier;
            }
            return damage;
        }

        /// <summary>
        /// Enters PreShot on the first call from Ready and runs the subclass hook while in Shot. It
        /// returns true when the projectile timer has run out. The firing bone advances before the
        /// tracer is queued, so with 3 bones the order is 1, 2, 0, 1. This needs at least one
        /// firing bone, because the modulo divides by the count.
        /// </summary>
        private bool updateShooting(WeaponTemplate template)
        {
            if (m_stage == EStage.Ready)
            {
                if (m_template.PreShootSFX != null)
                {
                    CombatInstance.EventQueue.addEvent(new PlaySound(m_template.PreShootSFX, m_ownerId));
                }
                m_stage = EStage.PreShot;
            }
            if (m_stage == EStage.Shot)
            {
                updateShot();
            }
            if (m_projectileTimeout <= 0f)
            {
                m_projectileTimeout = addTime(m_projectileTimeout, getProjectileTime());
                m_currentFiringBone++;
                m_currentFiringBone %= m_firingFx.Count;
                return true;
            }
            return false;
        }

        public int numFiringBarrels()
        {
            return Mathf.Max(1, m_template.NumFiringBarrels);
        }

        virtual protected void updateShot()
        {
        }

        /// <summary>
        /// Extends the owner-to-target line to the template's MaxRange plus ExtraRange, without
        /// AdditionalRange. Every unit along that line except the primary target takes damage
        /// scaled by the pass-through multiplier. The filter selects player units only when the
        /// owner is not player-controlled.
        /// </summary>
        private void doPassThroughDamage(int targetId, Store targetStore)
        {
            if (Template.PassThrough != null)
            {
                Store ownerStore = ObjectManager.instance.getStore(m_ownerId);
                if (ownerStore != null && targetStore != null)
                {
                    Vector3 target = targetStore.position;
                    target -= ownerStore.position;
                    target.Normalize();
                    target = target * (Template.MaxRange + Template.PassThrough.ExtraRange);
                    // The negated vector points from the target back toward the owner, so the
                    // primary target's FX lands on its owner-facing side.
                    doAoEFX(targetStore, -target);
                    target = ownerStore.position + target;
                    bool playerTargets = !(ownerStore.unitAi is PlayerControlledAI);
                    List<int> targetsHit = ObjectManager.instance.getObjectsOnLine(ownerStore.position, target, Template.PassThrough.Width, playerTargets);
                    foreach (int t in targetsHit)
                    {
                        if (targetId != t)
                        {
                            Store t2 = ObjectManager.instance.getStore(t);
                            if (t2 != null)
                            {
                                doDamageToTarget(t, false, true, t2, Template.PassThrough.DamageMultiplier);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With NumFiringBarrels set, the first N firing points recoil together, skipping any that
        /// do not exist. Otherwise only the current firing point recoils.
        /// </summary>
        public void addRecoil()
        {
            int boneCount = m_firingFx.Count;
            if (m_template.NumFiringBarrels > 0)
            {
                for (int i = 0; i < m_template.NumFiringBarrels; ++i)
                {
                    if (i < boneCount)
                    {
                        var fire = m_firingFx[i];
                        BarrelRecoils.addRecoil(fire.Barrel, fire.OriginalBarrelPosition, m_template.RecoilTime);
                    }
                }
            }
            else
            {
                if (m_currentFiringBone < boneCount)
                {
                    var fire = m_firingFx[m_currentFiringBone];
                    BarrelRecoils.addRecoil(fire.Barrel, fire.OriginalBarrelPosition, m_template.RecoilTime);
                }
            }
        }

        /// <summary>
        /// When the template has a Model, mech must be non-null, because its template supplies the
        /// pitch and scale. Instance i uses element i of each hand pair, 0 for right and 1 for
        /// left, so Instances above 2 runs past the pair.
        /// </summary>
        virtual protected void createObjects(GameObject owner, world.Mech mech)
        {
            if (m_template.Model != null)
            {
                m_weaponRotation = mech.Template.WeaponRotation;
                Object weaponTemplate = TemplateCache.getTemplate(m_template.Model);
                if (weaponTemplate == null)
                {
                    Logger.Bomb("unable to find weapon object template named " + m_template.Model + " in " + m_template);
                }
                var attachPoints = new List<string[]>();
                attachPoints.Add(new[] { "Bone_Hand_R", "Bone_Hand_L" });
                attachPoints.Add(new[] { "HandR", "HandL" });
                attachPoints.Add(new[] { "R_Hand", "L_Hand" });
                List<String[]> attachBones = attachPoints;
                m_objects = new GameObject[m_template.Instances];
                for (int i = 0; i < m_template.Instances; ++i)
                {
                    GameObject weapon = (GameObject)Object.Instantiate(weaponTemplate);
                    UnityUtils.SetTag(weapon, "fx");
                    UnityUtils.SetLayer(weapon, owner.layer);
                    m_template.setTexture(weapon);
                    Transform anchorObject = null;
                    // Naming schemes are tried in order, and the first one with a matching bone on
                    // the owner wins.
                    foreach (string[] arr in attachBones)
                    {
                        anchorObject = owner.getTransform(arr[i]);
                        if (anchorObject != null) break;
                    }
                    if (anchorObject == null)
                    {
                        Logger.Bomb("unable to find weapon anchor for " + mech.Template.Id);
                    }
                    // The inverse of the scale accumulated from owner to anchor, times the client
                    // weapon scale, keeps the model at its own size under a scaled hand.
                    var inverseScale = UnityUtils.getInverseScaleFromHeirarchy(anchorObject, owner, mech.Template.Scale);
                    inverseScale.Scale(Vector3.one * ClientSettings.WeaponModelScale);
                    // The parent is set before the position and rotation are zeroed, so the model
                    // ends up exactly on the hand bone with only the weapon pitch applied.
                    weapon.transform.parent = anchorObject;
                    weapon.transform.position = Vector3.zero;
                    weapon.transform.rotation = Quaternion.identity;
                    weapon.transform.localPosition = Vector3.zero;
                    weapon.transform.localRotation = Quaternion.Euler(m_weaponRotation, 0f, 0f);
                    weapon.transform.localScale = inverseScale;

                    addFiringBones(weapon);
                    m_objects[i] = weapon;
                }
            }
        }

        /// <summary>
        /// Collects numbered FX bones from 1 upward, trying three naming schemes for each index. It
        /// stops at the first index where none exists: "Bone_FX_01" is followed by "Bone_FX_02",
        /// and index 10 looks for "Bone_FX_010". A plain "Barrel" transform is checked first, so
        /// when it exists every firing point shares it.
        /// </summary>
        private void addFiringBones(GameObject owner)
        {
            if (owner != null)
            {
                int boneIndex = 1;
                Transform fxFiringBone = null;
                Transform barrelFiringBone = null;
                do
                {
                    fxFiringBone = owner.getTransform("Bone_FX_0" + boneIndex);
                    if (fxFiringBone == null)
                    {
                        fxFiringBone = owner.getTransform("Bone_WeaponFX_0" + boneIndex);
                    }
                    if (fxFiringBone == null)
                    {
                        fxFiringBone = owner.getTransform("Bone_Turret_FX_0" + boneIndex);
                    }
                    barrelFiringBone = owner.getTransform("Barrel");
                    if (barrelFiringBone == null)
                    {
                        barrelFiringBone = owner.getTransform("Barrel_0" + boneIndex);
                    }
                    if (barrelFiringBone == null)
                    {
                        barrelFiringBone = owner.getTransform("Barrels_0" + boneIndex);
                    }
                    if (barrelFiringBone == null)
                    {
                        barrelFiringBone = owner.getTransform("Barrels");
                    }
                    if (fxFiringBone != null)
                    {
                        FiringFX firingFx = new FiringFX();
                        firingFx.FX = fxFiringBone;
                        firingFx.Barrel = barrelFiringBone;
                        // The barrel's rest position is stored so recoil has a position to move
                        // back to. Firing points without a barrel store zero.
                        firingFx.OriginalBarrelPosition = barrelFiringBone == null ? Vector3.zero : firingFx.Barrel.localPosition;
                        m_firingFx.Add(firingFx);
                    }
                    boneIndex++;
                    if (boneIndex > 100)
                    {
                        Logger.Crash("unable to find firing bone for " + m_template.Id);
                    }
                }
                while (fxFiringBone != null);
            }
        }

        /// <summary>
        /// Adds one period and keeps adding it until the result is no longer negative, so a timer
        /// that overshot keeps its remainder. With original -1.2 and add 0.5, the steps are -0.7,
        /// -0.2, then 0.3.
        /// </summary>
        private float addTime(float original, float add)
        {
            original += add;
            for (; original < 0f; original += add)
            {
            }
            return original;
        }
     }

    /// <summary>
    /// Settings for pass-through shots: a damage multiplier for units behind the target, the line's
    /// width for the object query, and range beyond MaxRange.
    /// </summary>
    public class PassThroughData
    {
        public float DamageMultiplier;
        public float Width;
        public float ExtraRange;

        /// <summary>
        /// The "Damage" key fills DamageMultiplier. Each value is read with
        /// SettingsReader.getPossibleFloat.
        /// </summary>
        public PassThroughData(Dictionary<string, object> data)
        {
            DamageMultiplier = SettingsReader.getPossibleFloat(data, "Damage");
            Width = SettingsReader.getPossibleFloat(data, "Width");
            ExtraRange = SettingsReader.getPossibleFloat(data, "ExtraRange");
        }
    }
}
