namespace zonewar
{
	/// <summary>
	/// The zone war's state, kept by the manager. This part needs ZoneWarState and is built with it.
	/// </summary>
	public partial class ZoneWarManager
	{
		private ZoneWarState m_state;

		public ZoneWarState State
		{
			get { return m_state; }
		}

		/// <summary>
		/// Replaces the state: the old one is disposed and the new one starts from data.
		/// </summary>
		public void setState(ZoneWarState state, object data)
		{
			if (m_state != null)
			{
				m_state.dispose();
			}
			m_state = state;
			if (m_state != null)
			{
				m_state.init(data);
			}
		}

		partial void startState(object data)
		{
			setState(new ZoneWarState(), data);
		}

		partial void updateState(float time)
		{
			if (m_state != null)
			{
				m_state.update(time);
			}
		}
	}
}
