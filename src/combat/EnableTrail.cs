using System.Collections.Generic;
using UnityEngine;
using utils;

namespace combat
{
	/// <summary>
	/// Turns the trail that follows a dashing unit on (tinted with the ability's LUT row) or off.
	/// The trail is an effect object carried by the unit while it is on.
	/// </summary>
	public class EnableTrail : CombatEvent
	{
		private const string TRAIL_FX = "fx:prefabs/misc/DashTrailFX";

		private static Dictionary<int, GameObject> s_trails = new Dictionary<int, GameObject>();

		private int m_lutIndex;
		private bool m_enable;

		public EnableTrail(int owner, int lutIndex, bool enable) : base(owner)
		{
			m_lutIndex = lutIndex;
			m_enable = enable;
		}

		public override void execute()
		{
			GameObject trail;
			if (s_trails.TryGetValue(m_owner, out trail))
			{
				s_trails.Remove(m_owner);
				if (trail != null)
				{
					Object.Destroy(trail);
				}
			}
			if (!m_enable)
			{
				return;
			}
			GameObject owner = getObject(m_owner);
			GameObject template = TemplateCache.getTemplate(TRAIL_FX);
			if (owner == null || template == null)
			{
				return;
			}
			trail = (GameObject)Object.Instantiate(template, owner.transform.position, owner.transform.rotation);
			trail.transform.parent = owner.transform;
			if (m_lutIndex != 0)
			{
				UnityUtils.SetLUT(trail, m_lutIndex);
			}
			s_trails[m_owner] = trail;
		}
	}
}
