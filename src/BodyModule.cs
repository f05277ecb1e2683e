using UnityEngine;
using units;
using combat;
using Engine;

/// <summary>
/// The body of a unit: its health and the bar that shows it.
/// </summary>
public class BodyModule : MonoBehaviour
{
	/// <summary>
	/// The messages a body answers: damage (with a DamageInfo), and the invulnerability that a
	/// dash gives its owner while it runs.
	/// </summary>
	public const string DAMAGE = "onDamage";
	public const string ENABLE_INVULNERABLE = "onEnableInvulnerable";
	public const string DISABLE_INVULNERABLE = "onDisableInvulnerable";

	/// <summary>
	/// A hit: the damage, the unit that dealt it, and the share meant for shields. A shield
	/// (CombatDispatcher.OnModifyDamage) takes its part first and lowers what is left.
	/// </summary>
	public class DamageInfo
	{
		public float Amount;
		public int SourceId;
		public float ShieldAmount;

		public DamageInfo(float amount, int sourceId, float shieldAmount)
		{
			Amount = amount;
			SourceId = sourceId;
			ShieldAmount = shieldAmount;
		}
	}

	private float m_baseHealth;
	private float m_damage;
	private bool m_invulnerable;
	private bool m_dead;
	private HealthBar m_healthBar;

	/// <summary>
	/// The unit's AI, which keeps the current health and dies with the body. A structure that
	/// was given none uses the AI on its object.
	/// </summary>
	public UnitAI AI;

	/// <summary>
	/// The bar shown over the unit; minor units use a smaller one.
	/// </summary>
	protected virtual HealthBar createHealthBar()
	{
		return new HealthBar();
	}

	protected virtual void Start()
	{
		if (AI == null)
		{
			AI = GetComponent<UnitAI>();
		}
		m_healthBar = createHealthBar();
		m_healthBar.init(gameObject);
		updateHealth();
	}

	protected virtual void Update()
	{
		if (m_healthBar != null)
		{
			m_healthBar.Position = transform.position;
		}
	}

	protected virtual void OnDestroy()
	{
		if (m_healthBar != null)
		{
			m_healthBar.dispose();
			m_healthBar = null;
		}
	}

	public void setBaseHealth(float health)
	{
		m_baseHealth = health;
	}

	/// <summary>
	/// The health the unit has when unhurt.
	/// </summary>
	public float BaseHealth
	{
		get { return m_baseHealth; }
	}

	/// <summary>
	/// The damage taken so far.
	/// </summary>
	public float Damage
	{
		get { return m_damage; }
	}

	/// <summary>
	/// Sets the damage taken outright, without a hit: the damage a mech brings into the battle,
	/// the share kept when the base health changes.
	/// </summary>
	public float SyncDamage
	{
		get { return m_damage; }
		set
		{
			m_damage = Mathf.Clamp(value, 0f, m_baseHealth);
			updateHealth();
		}
	}

	/// <summary>
	/// Shows the health again after the base health changed.
	/// </summary>
	public void updateMaxHealth()
	{
		if (m_damage > m_baseHealth)
		{
			m_damage = m_baseHealth;
		}
		updateHealth();
	}

	private void onEnableInvulnerable()
	{
		m_invulnerable = true;
	}

	private void onDisableInvulnerable()
	{
		m_invulnerable = false;
	}

	/// <summary>
	/// A hit (the DAMAGE message). A shield takes its share first; what is left is taken off the
	/// health, and at none left the unit is killed.
	/// </summary>
	private void onDamage(DamageInfo info)
	{
		if (m_dead || m_invulnerable)
		{
			return;
		}
		int id = gameObject.GetInstanceID();
		if (CombatDispatcher.instance.OnModifyDamage != null)
		{
			CombatDispatcher.instance.OnModifyDamage(id, info);
		}
		if (info.Amount <= 0f)
		{
			return;
		}
		m_damage = Mathf.Min(m_damage + info.Amount, m_baseHealth);
		updateHealth();
		if (m_damage >= m_baseHealth)
		{
			m_dead = true;
			if (CombatDispatcher.instance.OnUnitKilled != null)
			{
				CombatDispatcher.instance.OnUnitKilled(new CombatDispatcher.UnitKilledData(id));
			}
			if (AI != null)
			{
				AI.Killed();
			}
			else
			{
				ObjectManager.instance.destroy(gameObject, false);
			}
		}
	}

	private void updateHealth()
	{
		if (m_healthBar != null)
		{
			m_healthBar.Value = m_baseHealth > 0f ? (m_baseHealth - m_damage) / m_baseHealth : 0f;
		}
		if (AI != null)
		{
			AI.CurrentHealth = BaseHealth - Damage;
		}
	}
}
