/*
 * Draws a beam for a weapon while its shot is active. shoot remembers the target id. startShot
 * replaces any earlier beam with a new instance of the template's tracer prefab, or the default
 * laser effect, and places it at once. displayUpdate restretches the beam each frame from the
 * current firing bone to the target's bounds centre. Every way a shot or the weapon ends goes
 * through removeLaser, which destroys the beam and clears the field, so a beam is never destroyed
 * twice.
 */
using UnityEngine;
using Engine;
using utils;
using world;

namespace combat
{
	/// <summary>
	/// A laser: through the shot stage a beam object joins the firing barrel to the target and
	/// follows both; it goes out when the shot ends or the weapon stops.
	/// </summary>
	public class LaserWeapon : Weapon
	{
		private const string LASER_FX = "fx:prefabs/misc/LaserFX";

		private int m_target;
		private GameObject m_laser;

		public LaserWeapon(GameObject owner, string template, Mech mech) : base(owner, template, mech)
		{
		}

		public override ShotResult shoot(int targetId)
		{
			// displayUpdate reads this id on every frame, so it is stored here rather than passed
			// along.
			m_target = targetId;
			return base.shoot(targetId);
		}

		protected override void startShot()
		{
			base.startShot();
			// Removes a beam left from an earlier shot, so each weapon has at most one beam.
			removeLaser();
			GameObject template = TemplateCache.getTemplate(Template.Tracer != null ? Template.Tracer : LASER_FX);
			if (template != null)
			{
				m_laser = (GameObject)Object.Instantiate(template);
				if (Template.LUTIndex != 0)
				{
					UnityUtils.SetLUT(m_laser, Template.LUTIndex);
				}
				displayUpdate(0f);
			}
		}

		protected override void stopShot()
		{
			removeLaser();
			base.stopShot();
		}

		public override void displayUpdate(float time)
		{
			if (m_laser == null)
			{
				return;
			}
			ObjectManager.Store target = ObjectManager.instance.getStore(m_target);
			Transform bone = currentFiringBone();
			// If the target is gone or no firing bone is found, the beam is removed rather than
			// left in place. Later calls then stop at the null check above.
			if (target == null || bone == null)
			{
				removeLaser();
				return;
			}
			Beam.stretch(m_laser, bone.position, target.position + target.unitAi.BoundsCenter);
		}

		public override void stop()
		{
			removeLaser();
			base.stop();
		}

		public override void halt()
		{
			removeLaser();
			base.halt();
		}

		public override void dispose()
		{
			removeLaser();
			base.dispose();
		}

		private void removeLaser()
		{
			if (m_laser != null)
			{
				Object.Destroy(m_laser);
				m_laser = null;
			}
		}
	}
}
