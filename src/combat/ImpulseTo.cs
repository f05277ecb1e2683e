using UnityEngine;

namespace combat
{
	/// <summary>
	/// Pushes the unit by a force on the ground plane (CombatUtils.getForce: from where it stands
	/// to where it goes) and sets its facing, as a behaviour steers a unit beside its target.
	/// </summary>
	public class ImpulseTo : CombatEvent
	{
		private Vector3 m_force;
		private Quaternion m_facing;

		public ImpulseTo(int owner, Vector3 force, Quaternion facing) : base(owner)
		{
			m_force = force;
			m_facing = facing;
		}

		public override void execute()
		{
			GameObject obj = getObject(m_owner);
			if (obj == null)
			{
				return;
			}
			obj.transform.position = obj.transform.position + m_force;
			obj.transform.rotation = m_facing;
		}
	}
}
