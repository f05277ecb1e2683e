/*
 * Runs the shield on one unit: it absorbs incoming damage, drains over time and draws the shield
 * effects. The component listens on OnActivateShield for its own instance id. Activation stores
 * the stats and sets a flag, and the next Update creates the effects and subscribes to damage,
 * visual-hit and radius events through enable(true, ...). While the shield is up, onModifyDamage
 * takes hits out of m_currentHealth. After DecayDelay seconds the shield drains itself over Decay
 * seconds. When health runs out, enable(false, false) unsubscribes, plays the intro animation
 * backwards and removes the effects.
 */
using UnityEngine;
using combat;
using settings;
using Engine;
using utils;

namespace units
{
	public class ShieldBehavior : MonoBehaviour
    {
        /// <summary>
        /// Size of the ring of recent hit directions, written to the material properties
        /// "HitVectors0" to "HitVectors3".
        /// </summary>
        private const int NUM_HIT_VECTORS = 4;
        
        /// <summary>
        /// Exists only while the intro animation plays; Update then destroys it and shows
        /// m_shieldStatic in its place.
        /// </summary>
        private GameObject                      m_shieldAnimated = null;
        private GameObject                      m_shieldStatic = null;
        private Vector3[]                       m_hitVectors = null;
        private Shield.ShieldInfo               m_shieldInfo;
        private HealthBar                       m_healthBar = null;
        /// <summary>
        /// Reused every frame to send decay damage through onModifyDamage, so self-drain follows
        /// the same path as real hits.
        /// </summary>
        private BodyModule.DamageInfo           m_tickDamage;
        private float                           m_currentHealth;
        private float                           m_maxHealth;
        private int                             m_hitIndex = 0;
        private int                             m_ownerId;

        /// <summary>
        /// STATE_DELAY counts down DecayDelay; STATE_DECAY counts down Decay while draining health.
        /// </summary>
        private const int                       STATE_DELAY = 0;
        private const int                       STATE_DECAY = 1;
        private int                             m_state = STATE_DELAY;
        private float                           m_timeout;
        /// <summary>
        /// Set by the event handler and used up by Update, so objects are created in the frame loop
        /// and not inside the dispatcher callback.
        /// </summary>
        private bool                            m_enable = false;


        // Use this for initialization
        void Start()
        {
            useGUILayout = false;
            m_enable = false;
            m_ownerId = gameObject.GetInstanceID();
            m_healthBar = new ShieldHealthBar();
            m_hitVectors = new Vector3[NUM_HIT_VECTORS];
            m_tickDamage = new BodyModule.DamageInfo(0, 0, 0);

            // Stays subscribed for the component's whole lifetime and is removed in OnDestroy.
            CombatDispatcher.instance.OnActivateShield += onActivateShield;
        }

        private void onActivateShield(int id, object data)
        {
            if (id == m_ownerId)
            {
                // Activating again while the shield is up resets health and the delay timer;
                // enable(true) then skips creating new objects and only refills the bar.
                m_shieldInfo = data as Shield.ShieldInfo;
                m_state = STATE_DELAY;
                m_timeout = m_shieldInfo.DecayDelay;
                m_currentHealth = m_shieldInfo.HitPoints;
                m_maxHealth = m_shieldInfo.HitPoints;

                m_enable = true;
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (m_enable)
            {
                for (int i = 0; i < NUM_HIT_VECTORS; i++)
                {
                    m_hitVectors[i] = Vector3.zero;
                }

                enable(true, false);
                m_healthBar.Value = 1;
                m_enable = false;
            }

            // Zero health means the shield was never activated or has broken, so the timers,
            // effects and bar are left alone.
            if (m_currentHealth != 0)
            {
                // A timeout of zero or less stops both phases; with Decay 0 there is no drain
                // phase and the shield lasts until hits break it.
                if (m_timeout > 0)
                {
                    float dt = Time.deltaTime;
                    m_timeout -= dt;
                    if (m_timeout <= 0)
                    {
                        // Example: DecayDelay 3 and Decay 5 give three seconds at full strength
                        // followed by a five-second drain.
                        if (m_state == STATE_DELAY && m_shieldInfo.Decay > 0)
                        {
                            m_state = STATE_DECAY;
                            m_timeout = m_shieldInfo.Decay;
                        }
                    }

                    // The drain rate is HitPoints / Decay per second; 100 points over 5 seconds is
                    // 20 per second, about 0.33 per frame at 60 fps. The rate uses full HitPoints,
                    // so earlier hits make the drain end the shield sooner.
                    if (m_state == STATE_DECAY)
                    {
                        m_tickDamage.Amount = m_shieldInfo.HitPoints;
                        m_tickDamage.Amount /= m_shieldInfo.Decay;
                        m_tickDamage.Amount *= dt;
                        onModifyDamage(m_ownerId, m_tickDamage);
                    }
                }

                m_healthBar.Position = gameObject.transform.position;

                // Once the intro animation ends, the static shield takes its place.
                if (m_shieldAnimated != null && !m_shieldAnimated.animation.isPlaying)
                {
                    m_shieldStatic.SetActive(true);
                    GameObject.Destroy(m_shieldAnimated);
                    m_shieldAnimated = null;
                }

                if (m_shieldStatic != null || m_shieldAnimated != null)
                {
                    for (int i = 0; i < NUM_HIT_VECTORS; i++)
                    {
                        if (m_shieldStatic != null)
                        {
                            m_shieldStatic.setMaterialVectorValue("HitVectors" + i, m_hitVectors[i]);

                        }
                        else if (m_shieldAnimated != null)
                        {
                            m_shieldAnimated.setMaterialVectorValue("HitVectors" + i, m_hitVectors[i]);
                        }
                        // Fades each hit direction by 10% per frame; after 10 frames a hit is at
                        // about 0.35 of its strength, so hit effects die away.
                        m_hitVectors[i] *= 0.9f;
                    }
                }
            }
        }

        void OnDestroy()
        {
            CombatDispatcher.instance.OnActivateShield -= onActivateShield;

            // Passing destroy=true skips the reverse animation, since the owner is being
            // destroyed.
            enable(false, true);
            m_hitVectors = null;
        }

        void enable(bool on, bool destroy)
        {
            if (on)
            {
                // Creating the objects only when none exist stops handlers from being subscribed
                // twice and stops duplicate effects on re-activation.
                if (m_shieldStatic == null)
                {
                    CombatDispatcher.instance.OnModifyDamage += onModifyDamage;
                    CombatDispatcher.instance.OnVisualDamage += onVisualDamage;
                    CombatDispatcher.instance.OnAdjustedRadius += onAdjustedRadius;

                    // Inverting the owner's scale undoes the parent scaling, so the shield keeps
                    // its prefab size; an owner scale of 2 gives the child 0.5 times the prefab
                    // scale.
                    Vector3 localScale = gameObject.transform.localScale;
                    localScale.x = 1.0f / localScale.x;
                    localScale.y = 1.0f / localScale.y;
                    localScale.z = 1.0f / localScale.z;

                    disposeShieldAnimation();

                    UnityEngine.Object prefab = TemplateCache.getTemplate("fx:prefabs/misc/ShieldFXInitialize");
					m_shieldAnimated = ((GameObject)GameObject.Instantiate(prefab));
                    // Plays the intro at double speed.
                    m_shieldAnimated.animation["Initialize"].speed = 2.0f;

                    UnityUtils.SetLUT(m_shieldAnimated, m_shieldInfo.LUTIndex);

                    localScale.x *= m_shieldAnimated.transform.localScale.x;
                    localScale.y *= m_shieldAnimated.transform.localScale.y;
                    localScale.z *= m_shieldAnimated.transform.localScale.z;
                    m_shieldAnimated.transform.parent = gameObject.transform;
                    m_shieldAnimated.transform.localScale = localScale;
                    m_shieldAnimated.transform.localPosition = Vector3.up * 1.5f;

                    prefab = TemplateCache.getTemplate("fx:prefabs/misc/ShieldFXStatic");
                    // Created at the intro object's pose and kept inactive until Update sees the
                    // intro finish.
                    m_shieldStatic = ((GameObject)GameObject.Instantiate(prefab, m_shieldAnimated.transform.position, m_shieldAnimated.transform.rotation));

                    UnityUtils.SetLUT(m_shieldStatic, m_shieldInfo.LUTIndex);

                    m_shieldStatic.transform.parent = gameObject.transform;
                    m_shieldStatic.SetActive(false);

                    m_healthBar.init(gameObject);
                }
                m_healthBar.Value = 1;
            }
            else
            {
                if(m_shieldStatic != null)
                {
                    CombatDispatcher.instance.OnModifyDamage -= onModifyDamage;
                    CombatDispatcher.instance.OnVisualDamage -= onVisualDamage;
                    CombatDispatcher.instance.OnAdjustedRadius -= onAdjustedRadius;

                    // When the shield breaks in play, a new intro object starts at the clip's end
                    // with speed -2, so it plays backwards. It destroys itself after the clip
                    // length.
                    if (!destroy)
                    {
                        disposeShieldAnimation();


                        UnityEngine.Object prefab = TemplateCache.getTemplate("fx:prefabs/misc/ShieldFXInitialize");
						m_shieldAnimated = ((GameObject)GameObject.Instantiate(prefab, m_shieldStatic.transform.position, m_shieldStatic.transform.rotation));

                        UnityUtils.SetLUT(m_shieldAnimated, m_shieldInfo.LUTIndex);

                        m_shieldAnimated.transform.parent = gameObject.transform;

                        float ntime = m_shieldAnimated.animation["Initialize"].length;
                        m_shieldAnimated.animation["Initialize"].speed = -2.0f;
                        m_shieldAnimated.animation["Initialize"].time = ntime;

                        m_shieldAnimated.animation.Play();
                        GameObject.Destroy(m_shieldAnimated, ntime);
                        // The reference is dropped so Update won't treat it as an intro to swap;
                        // the timed Destroy still removes it.
                        m_shieldAnimated = null;
                    }

                    GameObject.Destroy(m_shieldStatic);
                    m_shieldStatic = null;

                    m_healthBar.dispose();
                }
            }
        }

        void onVisualDamage(int id, object data)
        {
            if (id == m_ownerId)
            {
                Engine.ObjectManager.Store store = Engine.ObjectManager.instance.getStore(m_ownerId);
                if(store != null)
                {
                    // For visual damage the data argument is expected to be the world-space hit
                    // point.
                    Vector3 hitPoint = (Vector3)data;
    
                    Vector3 hitVector = hitPoint - store.position;
                    hitVector.Normalize();

                    // Example: with four slots, the fifth hit (index 4) overwrites slot 0 and
                    // index 5 goes to slot 1.
                    m_hitVectors[m_hitIndex % NUM_HIT_VECTORS] = hitVector;
                    ++m_hitIndex;
                }
            }
        }

        void onAdjustedRadius(int id, ref float amount)
        {
            if (id == m_ownerId)
            {
                // While subscribed, the radius reported for this owner is replaced with 8.
                amount = 8;
            }
        }

        void onModifyDamage(int id, BodyModule.DamageInfo damageInfo)
        {
            if(id == m_ownerId)
            {
                // A positive ShieldAmount is used in place of Amount as the damage the shield
                // sees.
                float damage = damageInfo.ShieldAmount > 0 ? damageInfo.ShieldAmount : damageInfo.Amount;
                if (damage > 0)
                {
                    if (m_shieldInfo.ArmorTemplate != null)
                    {
                        ObjectManager.Store srcStore = ObjectManager.instance.getStore(damageInfo.SourceId);
                        if (srcStore != null)
                        {
                            // Scales damage by the armor's multiplier for the attacking unit's
                            // template; the multiplier is skipped when the source has no store.
                            damage *= m_shieldInfo.ArmorTemplate.getDamageMultiplier(srcStore.unitAi.Template.Id);
                        }
                    }

                    // The comparison is strict, so damage equal to the remaining health breaks the
                    // shield; smaller damage is fully absorbed and both amounts are zeroed.
                    if (m_currentHealth > damage)
                    {
                        m_currentHealth -= damage;
                        damageInfo.ShieldAmount = 0;
                        damageInfo.Amount = 0;
                        m_healthBar.Value = m_currentHealth / m_maxHealth;
                    }
                    else
                    {
                        enable(false, false);
                        if (damageInfo.ShieldAmount > 0)
                        {
                            // Example: ShieldAmount 50 with 20 health left gives a factor of 0.4,
                            // so Amount is scaled by 0.6. The factor uses the raw ShieldAmount,
                            // without the armor multiplier.
                            float secondHalfFactor = m_currentHealth;
                            secondHalfFactor /= damageInfo.ShieldAmount;
                            damageInfo.Amount *= 1.0f - secondHalfFactor;
                        }
                        else
                        {
                            // Example: 50 damage against 20 health lets 30 through; the result is
                            // clamped at 0.
                            damageInfo.Amount = Mathf.Max(0, damageInfo.Amount - m_currentHealth);
                        }
                        damageInfo.ShieldAmount = 0;
                        // Zero health is the broken state that makes Update skip its work.
                        m_currentHealth = 0;
                    }
                }
            }
        }

        void disposeShieldAnimation()
        {
            if (m_shieldAnimated != null)
            {
                GameObject.Destroy(m_shieldAnimated);
                m_shieldAnimated = null;
            }
        }
    }
}
