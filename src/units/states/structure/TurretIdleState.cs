/*
 * Idle behaviour that sweeps a turret bone back and forth. Each sweep picks a random yaw within 45
 * degrees of the structure's own facing and eases towards it over a time set by the template's
 * rotate speed. It then pauses one to two seconds before the next sweep. setDest captures the
 * start and target rotations, and update interpolates between them and turns the bone towards the
 * result.
 */
using System;
using UnityEngine;
using Engine;
using settings;

namespace units.states.structure
{
	public class TurretIdleState : UpgradableIdleState
	{
		private Quaternion m_source;
		private Quaternion m_destination;
		private Transform m_bone;
		private float m_rotateSpeed;
		private Vector3 m_position;
		private float m_timeout;
		private float m_rotateTime;
		/// <summary>
		/// Zero on construction, so the first sweep begins on the first update.
		/// </summary>
		private float m_wait;
		
		public TurretIdleState()
		{
		}
		
		public override State.EResult enter(object data) {
			m_bone = TurretAI.getTurretBone(Owner);
			StoredDataModule storedData = (StoredDataModule)Owner.GetComponent(typeof(StoredDataModule));
			// RotateSpeed acts as degrees per second: setDest divides an angle by it, and update
			// uses it as RotateTowards' degree step per second.
			ObjectTemplate template = ObjectTemplate.Templates[storedData.Template];
			m_rotateSpeed = template.RotateSpeed;
			setDest();
			return base.enter(data);
		}
		
		public override State.EResult update(float time) {
			m_wait -= time;
			if (m_wait < 0) {
				m_timeout -= time;
				if (m_timeout < 0) {
					// A finished sweep picks the next target at once, but movement resumes only
					// after the random 1 to 2 second wait runs out.
					setDest();
					m_wait = UnityEngine.Random.Range(1f, 2f);
				}
				else {
					ObjectManager.Entry entry = ObjectManager.instance.getEntry(Owner.GetInstanceID());
					if (entry != null) {
						// t runs from 0 to 1 as m_timeout counts down; for example, a 2 s sweep
						// with 0.5 s left gives t = 0.75, which SmoothStep eases to about 0.84.
						float t = 1f - m_timeout / m_rotateTime;
						t = Mathf.SmoothStep(0f, 1f, t);
						Quaternion r = Quaternion.Slerp(m_source, m_destination, t);
						
						Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, r, Vector3.one);
						// The interpolated rotation becomes an aim point one unit ahead of the
						// position captured in setDest, and the bone faces that point on the
						// ground plane from the object's current position.
						Vector3 forward = m.MultiplyPoint(Vector3.forward);
						forward.x += m_position.x;
						forward.z += m_position.z;
						
						Vector3 towards = forward;
						towards.x -= entry.transform.position.x;
						towards.z -= entry.transform.position.z;
						towards.y = 0;
						
						Quaternion src = m_bone.rotation;
						Quaternion dst = Quaternion.LookRotation(towards);
						if (Mathf.Abs(Quaternion.Angle(src, dst)) > 0.01f) {
							// Turning is capped at rotateSpeed degrees per second using
							// Time.deltaTime rather than the update's time argument, and
							// differences under 0.01 degrees are skipped.
							m_bone.rotation = Quaternion.RotateTowards(src, dst, Time.deltaTime * m_rotateSpeed);
						}
					}
				}
			}
			return base.update(time);
		}
		
		private void setDest() {
			ObjectManager.Entry entry = ObjectManager.instance.getEntry(Owner.GetInstanceID());
			// Without an entry nothing changes, and the previous sweep values stay.
			if (entry != null) {
				m_position = entry.transform.position;
				m_source = m_bone.rotation;
				float rotateBy = UnityEngine.Random.Range(-45f, 45f);
				// The target is relative to the structure's own rotation, not the bone's; for
				// example, rotateBy -30 with a rotate speed of 60 gives a 0.5 second sweep.
				m_destination = entry.transform.rotation * Quaternion.Euler(0.0f, rotateBy, 0.0f);
				m_rotateTime = Mathf.Abs(rotateBy) / m_rotateSpeed;
				m_timeout = m_rotateTime;
			}
		}
	}
}
