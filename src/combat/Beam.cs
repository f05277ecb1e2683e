using UnityEngine;
using Engine;
using units.states;
using utils;

namespace combat
{
	/// <summary>
	/// A beam that a structure holds on one target. While it is on a target it is a link of the
	/// beam network (BeamManager) and the target hears of it (StateDispatcher.OnBeamEnable with
	/// EnableInfo), so that a reflector passes it on; switching target or stopping turns it off.
	/// The beam object is stretched from the firing bone to the target.
	/// </summary>
	public class Beam : Weapon
	{
		private const string BEAM_FX = "fx:prefabs/misc/BeamFX";

		/// <summary>
		/// What OnBeamEnable tells the beam's target: whether the beam of Source is now on it.
		/// </summary>
		public class EnableInfo
		{
			public bool Enabled;
			public int Source;
		}

		private int m_target;
		private GameObject m_beam;

		public Beam(GameObject owner, string template) : base(owner, template, null)
		{
		}

		public override int getTarget()
		{
			return m_target;
		}

		public override ShotResult shoot(int targetId)
		{
			if (targetId != m_target)
			{
				disable();
				enable(targetId);
			}
			return base.shoot(targetId);
		}

		public override void displayUpdate(float time)
		{
			if (m_beam == null)
			{
				return;
			}
			ObjectManager.Store target = ObjectManager.instance.getStore(m_target);
			Transform bone = currentFiringBone();
			if (target == null || bone == null)
			{
				disable();
				return;
			}
			stretch(m_beam, bone.position, target.position + target.unitAi.BoundsCenter);
		}

		public override void stop()
		{
			disable();
			base.stop();
		}

		public override void halt()
		{
			disable();
			base.halt();
		}

		public override void combatComplete()
		{
			disable();
			base.combatComplete();
		}

		public override void dispose()
		{
			disable();
			base.dispose();
		}

		protected virtual void enable(int targetId)
		{
			m_target = targetId;
			if (BeamManager.Instance != null)
			{
				BeamManager.Instance.addLink(m_ownerId, targetId, getMaxRange());
			}
			notify(targetId, true);
			GameObject template = TemplateCache.getTemplate(Template.Tracer != null ? Template.Tracer : BEAM_FX);
			if (template != null)
			{
				m_beam = (GameObject)Object.Instantiate(template);
				if (Template.LUTIndex != 0)
				{
					UnityUtils.SetLUT(m_beam, Template.LUTIndex);
				}
				displayUpdate(0f);
			}
		}

		protected virtual void disable()
		{
			if (m_beam != null)
			{
				Object.Destroy(m_beam);
				m_beam = null;
			}
			if (m_target == 0)
			{
				return;
			}
			int target = m_target;
			m_target = 0;
			if (BeamManager.Instance != null)
			{
				BeamManager.Instance.removeLink(m_ownerId, target);
			}
			notify(target, false);
		}

		private void notify(int target, bool enabled)
		{
			if (StateDispatcher.instance.OnBeamEnable != null)
			{
				EnableInfo info = new EnableInfo();
				info.Enabled = enabled;
				info.Source = m_ownerId;
				StateDispatcher.instance.OnBeamEnable(target, m_ownerId, info);
			}
		}

		/// <summary>
		/// Lays a beam object (a unit long along its z) from one point to another.
		/// </summary>
		public static void stretch(GameObject beam, Vector3 from, Vector3 to)
		{
			Vector3 direction = to - from;
			beam.transform.position = (from + to) * 0.5f;
			if (direction.sqrMagnitude > 0f)
			{
				beam.transform.rotation = Quaternion.LookRotation(direction);
			}
			Vector3 scale = beam.transform.localScale;
			scale.z = direction.magnitude;
			beam.transform.localScale = scale;
		}
	}
}
