using UnityEngine;
using Engine;
using settings;

namespace units
{
	/// <summary>
	/// The decoy rig power: a hologram mech that enemies must shoot first (it is a decoy, so an
	/// enemy that targets it cannot switch away). It is registered as a player unit, does not keep
	/// the player from losing, and disappears, fading out, when its active time ends or it is
	/// destroyed.
	/// </summary>
	public class DecoyRigAI : UnitAI
	{
		private UnitTemplate m_template;
		private DecoyRigFX m_fx;
		private float m_timeout;
		private bool m_registered;
		private bool m_killed;

		public DecoyRigAI()
		{
		}

		public void setStats(PowerTemplate template)
		{
			m_timeout = template.ActiveTime;
		}

		protected override void Start()
		{
			base.Start();
			ObjectManager.instance.registerPlayerUnit(gameObject);
			m_registered = true;
			m_fx = new DecoyRigFX(gameObject, false);
		}

		protected override void Update()
		{
			base.Update();
			float time = Time.deltaTime;
			if (!m_killed && m_timeout > 0f)
			{
				m_timeout -= time;
				if (m_timeout <= 0f)
				{
					Killed();
				}
			}
			// Once killed, the object goes when the fade-out is done.
			if (m_fx != null && m_fx.update(time) && m_killed)
			{
				GameObject.Destroy(gameObject);
			}
		}

		public override void Killed()
		{
			if (m_killed)
			{
				return;
			}
			m_killed = true;
			unregister();
			ObjectManager.instance.addToDestroy(gameObject);
			if (m_fx != null)
			{
				m_fx.Killed = true;
			}
			else
			{
				GameObject.Destroy(gameObject);
			}
		}

		private void unregister()
		{
			if (m_registered)
			{
				ObjectManager.instance.unregisterPlayerUnit(gameObject);
				m_registered = false;
			}
		}

		protected override void OnDestroy()
		{
			unregister();
			if (m_fx != null)
			{
				m_fx.dispose();
				m_fx = null;
			}
			base.OnDestroy();
		}

		public override UnitTemplate Template
		{
			get { return m_template; }
			set { m_template = value; }
		}

		public override bool isDecoy()
		{
			return true;
		}

		public override bool preventsDefeat()
		{
			return false;
		}
	}
}
