using System.Collections.Generic;

namespace combat
{
	/// <summary>
	/// The queue of the fight's events (CombatInstance.EventQueue). The units' AI runs on its own
	/// thread (AIProcess) and may not touch the engine's objects, so it queues what it does to
	/// them: an event is run by execute on the main thread, a delayed one once updateTimedEvents
	/// has counted its delay down. The queue holds up to CAPACITY events waiting to run; full
	/// tells the AI to hold back what it can leave out (effects).
	/// </summary>
	public class EventQueue
	{
		public const int CAPACITY = 256;

		private class TimedEvent
		{
			public Event Event;
			public float Delay;
		}

		private List<Event> m_events = new List<Event>(CAPACITY);
		private List<TimedEvent> m_timed = new List<TimedEvent>();

		public void addEvent(Event ev)
		{
			lock (this)
			{
				m_events.Add(ev);
			}
		}

		/// <summary>
		/// The event runs once delay seconds of the fight have passed (at once for none).
		/// </summary>
		public void addEvent(Event ev, float delay)
		{
			if (delay <= 0f)
			{
				addEvent(ev);
				return;
			}
			TimedEvent timed = new TimedEvent();
			timed.Event = ev;
			timed.Delay = delay;
			lock (this)
			{
				m_timed.Add(timed);
			}
		}

		public bool full()
		{
			lock (this)
			{
				return m_events.Count >= CAPACITY;
			}
		}

		/// <summary>
		/// Counts the delayed events down by the time step; those that are due join the events
		/// waiting to run, in the order they were queued.
		/// </summary>
		public void updateTimedEvents(float time)
		{
			lock (this)
			{
				for (int i = 0; i < m_timed.Count; )
				{
					TimedEvent timed = m_timed[i];
					timed.Delay -= time;
					if (timed.Delay <= 0f)
					{
						m_events.Add(timed.Event);
						m_timed.RemoveAt(i);
					}
					else
					{
						++i;
					}
				}
			}
		}

		/// <summary>
		/// Runs the events waiting to run, on the main thread. Events that they queue in turn
		/// run on the next call.
		/// </summary>
		public void execute()
		{
			List<Event> events;
			lock (this)
			{
				if (m_events.Count == 0)
				{
					return;
				}
				events = m_events;
				m_events = new List<Event>(CAPACITY);
			}
			foreach (Event ev in events)
			{
				try
				{
					ev.execute();
				}
				catch (System.Exception e)
				{
					Engine.Logger.Exception(e);
				}
			}
		}
	}
}
