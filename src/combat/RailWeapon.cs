using UnityEngine;
using Engine;
using utils;
using world;

namespace combat
{
	/// <summary>
	/// A rail gun: each shot leaves a straight streak, in the colour of its LUT row, from the
	/// firing barrel out to the target (or to full range for a pass-through slug), which fades by
	/// itself after a moment.
	/// </summary>
	public class RailWeapon : Weapon
	{
		private const string RAIL_FX = "fx:prefabs/misc/RailFX";
		private const float STREAK_TIME = 0.5f;

		private int m_lutIndex;

		public RailWeapon(GameObject owner, string template, Mech mech, int lutIndex) : base(owner, template, mech)
		{
			m_lutIndex = lutIndex;
		}

		public override ShotResult shoot(int targetId)
		{
			ShotResult result = base.shoot(targetId);
			if (result == ShotResult.Tracer)
			{
				streak(targetId);
			}
			return result;
		}

		private void streak(int targetId)
		{
			ObjectManager.Store owner = ObjectManager.instance.getStore(m_ownerId);
			ObjectManager.Store target = ObjectManager.instance.getStore(targetId);
			Transform bone = currentFiringBone();
			GameObject template = TemplateCache.getTemplate(RAIL_FX);
			if (owner == null || target == null || bone == null || template == null)
			{
				return;
			}
			Vector3 end = target.position + target.unitAi.BoundsCenter;
			if (Template.PassThrough != null)
			{
				Vector3 direction = end - bone.position;
				direction.Normalize();
				end = bone.position + direction * (getMaxRange() + Template.PassThrough.ExtraRange);
			}
			GameObject fx = (GameObject)Object.Instantiate(template);
			Beam.stretch(fx, bone.position, end);
			if (m_lutIndex != 0)
			{
				UnityUtils.SetLUT(fx, m_lutIndex);
			}
			fx.AddComponent<TimedDie>().Timeout = STREAK_TIME;
		}
	}
}
