/*
 * A special ability that burns all its targets together. Once the base accepts it, execute hits
 * each target that has a live store and gives it its own beam, keyed by object id. update then
 * runs for m_duration seconds. It stretches each beam from the rig's bone to its target, drops the
 * beams of targets that are gone, and queues a damage event for the share of damage that matches
 * the elapsed step. dispose destroys any beams that are left.
 */
using System.Collections.Generic;
using UnityEngine;
using Engine;
using combat;
using settings;
using utils;
using world;

namespace units
{
	/// <summary>
	/// A laser that cuts into each picked target at once: for the template's Timeout seconds a
	/// beam runs from the rig's ability bone to every target and burns it, so that over the whole
	/// cut each target takes the ability's damage for it. Each target counts as hit once, when
	/// the cut begins.
	/// </summary>
	public class CuttingLaser : SpecialAbility
	{
		private const string LASER_FX = "fx:prefabs/misc/CuttingLaserFX";
		private const float DEFAULT_TIME = 1f;

		private GameObject m_ownerObject;
		private Dictionary<int, GameObject> m_lasers = new Dictionary<int, GameObject>();
		private float m_time;
		private float m_duration;
		private int m_lutIndex;

		public CuttingLaser(GameObject owner, Mech mech, string template) : base(owner.GetInstanceID(), mech, template)
		{
			m_ownerObject = owner;
			// A zero or negative Timeout would make the per-step share below divide by zero, so
			// one second is used instead.
			m_duration = Template.Timeout > 0f ? Template.Timeout : DEFAULT_TIME;
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			m_lutIndex = ComponentUtils.LUTIndex(mech, player.MechData, 3);
		}

		public override bool execute()
		{
			if (!base.execute())
			{
				return false;
			}
			m_time = 0f;
			GameObject template = TemplateCache.getTemplate(LASER_FX);
			foreach (AbilityTarget target in m_targets)
			{
				ObjectManager.Store store = ObjectManager.instance.getStore(target.objId);
				// A target whose store is gone is skipped without a hit. A target id that already
				// has a beam is skipped too, so it gets neither a second beam nor a second hit.
				if (store == null || m_lasers.ContainsKey(target.objId))
				{
					continue;
				}
				hit(target.objId, store);
				if (template != null)
				{
					GameObject laser = (GameObject)Object.Instantiate(template);
					if (m_lutIndex != 0)
					{
						UnityUtils.SetLUT(laser, m_lutIndex);
					}
					m_lasers[target.objId] = laser;
				}
			}
			return true;
		}

		public override bool update(float time)
		{
			if (m_targets == null)
			{
				// Before any targets are set there is nothing to burn, so update returns true at
				// once.
				return true;
			}
			// step is the part of this tick that still falls inside the cut, so the steps add up
			// to m_duration. For a 1 s cut at 0.4 s ticks, the steps are 0.4, 0.4 and 0.2, and the
			// cut ends on the third tick with m_time at 1.2.
			float step = Mathf.Min(time, m_duration - m_time);
			// m_time takes the whole tick, so the return below ends the cut on the tick that
			// reaches the duration.
			m_time += time;
			Vector3 from = laserStart();
			foreach (AbilityTarget target in m_targets)
			{
				ObjectManager.Store store = ObjectManager.instance.getStore(target.objId);
				GameObject laser;
				m_lasers.TryGetValue(target.objId, out laser);
				if (store == null)
				{
					if (laser != null)
					{
						Object.Destroy(laser);
						m_lasers.Remove(target.objId);
					}
					continue;
				}
				if (laser != null)
				{
					Beam.stretch(laser, from, store.position + store.unitAi.BoundsCenter);
				}
				if (step > 0f)
				{
					// Damage is recomputed on every tick for the target's template, with the
					// addition applied before the multiplier. For example, 100 base plus 20
					// addition, times 1.5, gives 180 over the cut, which is 72 for a 0.4 s step of
					// a 1 s cut.
					float damage = Template.getDamage(store.unitAi.Template.Id) + DamageAddition();
					damage *= DamageMultiplier(store.unitAi.Template.Id);
					DoDamage dmg = new DoDamage(Owner, target.objId, damage * step / m_duration);
					dmg.Crit = m_crit;
					CombatInstance.EventQueue.addEvent(dmg);
				}
			}
			base.update(time);
			return m_time >= m_duration;
		}

		public override void dispose()
		{
			foreach (GameObject laser in m_lasers.Values)
			{
				if (laser != null)
				{
					Object.Destroy(laser);
				}
			}
			m_lasers.Clear();
			base.dispose();
		}

		private Vector3 laserStart()
		{
			if (Template.Bone != null)
			{
				Transform bone = UnityUtils.getTransform(m_ownerObject, Template.Bone);
				if (bone != null)
				{
					return bone.position;
				}
			}
			// If no bone is named, or the named bone is not found, the beam starts one unit above
			// the owner's origin.
			return m_ownerObject.transform.position + Vector3.up;
		}
	}
}
