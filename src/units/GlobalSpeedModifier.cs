/*
 * Speed modifier holding a fixed factor set at construction and returned unchanged by Modifier.
 */
namespace units
{
	public class GlobalSpeedModifier : ISpeedModifier
	{
		private float m_modifier;

		public GlobalSpeedModifier (float mod)
		{
			m_modifier = mod;
		}

		#region ISpeedModifier implementation

		public float Modifier {
			get {
				return m_modifier;
			}
		}
		#endregion
	}
}
