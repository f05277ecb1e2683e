using UnityEngine;

namespace combat
{
	/// <summary>
	/// Draws the line of a dash from its start to its end (units.DashLineFX fades it out).
	/// </summary>
	public class DashLineFX : CombatEvent
	{
		private Vector3 m_start;
		private Vector3 m_end;
		private int m_lutIndex;

		public DashLineFX(Vector3 start, Vector3 end, int lutIndex) : base(0)
		{
			m_start = start;
			m_end = end;
			m_lutIndex = lutIndex;
		}

		public override void execute()
		{
			units.DashLineFX.Create(m_start, m_end, m_lutIndex);
		}
	}
}
