/*
 * Keeps the per-frame time step and adds the time spent paused, reported on resume, to the next
 * frame only.
 */
namespace Engine
{
	public class GlobalTime
	{
		public static GlobalTime Instance;
		
		float m_delta;
		float m_sleepTime;

		private GlobalTime()
		{
			ProcessManager.onResume += onResume;
		}
		
		public static void Init()
		{
			Instance = new GlobalTime();
		}
		
		public float update(float delta)
		{
			m_delta = delta;
			
			if (m_sleepTime != 0)
			{
				m_delta += m_sleepTime;
				m_sleepTime = 0;
			}

			return m_delta;
		}
		
		public float Delta { get { return m_delta; } }
		
		void onResume( object data )
		{
			long ms_pause_time = (long)data;
			// Converts milliseconds to seconds; data must be a boxed long, e.g. 2500 becomes 2.5 s
			// added to the next delta.
			m_sleepTime = ms_pause_time * 0.001f;
		}
		
		
	}
}
