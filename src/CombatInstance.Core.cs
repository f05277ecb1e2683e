using System.Collections.Generic;
using combat;
using world;

public partial class CombatInstance
{
	private static CombatEventQueue s_eventQueue = new CombatEventQueue();
	private static AIProcess s_aiProcess;

	/// <summary>
	/// The combat events (damage, effects, sounds, objects made and removed) that the units'
	/// states and weapons give on the AI thread; they run on the main thread each frame.
	/// </summary>
	public static CombatEventQueue EventQueue
	{
		get { return s_eventQueue; }
	}

	/// <summary>
	/// The thread that runs the units' state machines and the delayed shots.
	/// </summary>
	public static AIProcess AIProcess
	{
		get { return s_aiProcess; }
	}

	partial void awakeCore()
	{
		s_eventQueue.clear();
		s_aiProcess = new AIProcess();
		s_aiProcess.init();
	}

	partial void updateCore(float time)
	{
		s_aiProcess.update(time);
		s_eventQueue.execute();
	}

	partial void destroyCore()
	{
		if (s_aiProcess != null)
		{
			s_aiProcess.deinit();
			s_aiProcess = null;
		}
		s_eventQueue.clear();
	}

	/// <summary>
	/// Events are added from the AI thread and the main thread, so every access is locked. A
	/// delayed event waits on the AI thread's clock (updateTimedEvents) until its time is up.
	/// </summary>
	public class CombatEventQueue
	{
		// The queue counts as full at this many events; effects that can be left out are then skipped.
		private const int MAX_EVENTS = 0x200;

		private class TimedEvent
		{
			public Event ev;
			public float time;
		}

		private object m_lock = new object();
		private List<Event> m_events = new List<Event>(MAX_EVENTS);
		private List<Event> m_executing = new List<Event>(MAX_EVENTS);
		private List<TimedEvent> m_timedEvents = new List<TimedEvent>();

		public void addEvent(Event ev)
		{
			lock (m_lock)
			{
				m_events.Add(ev);
			}
		}

		/// <summary>
		/// The event runs once delay seconds of the AI clock have passed (a shell's travel time).
		/// </summary>
		public void addEvent(Event ev, float delay)
		{
			lock (m_lock)
			{
				m_timedEvents.Add(new TimedEvent { ev = ev, time = delay });
			}
		}

		public bool full()
		{
			lock (m_lock)
			{
				return m_events.Count >= MAX_EVENTS;
			}
		}

		/// <summary>
		/// Counts the delayed events down; those whose time is up join the queue in the order they
		/// were added.
		/// </summary>
		public void updateTimedEvents(float time)
		{
			lock (m_lock)
			{
				for (int i = 0; i < m_timedEvents.Count; )
				{
					TimedEvent timed = m_timedEvents[i];
					timed.time -= time;
					if (timed.time <= 0f)
					{
						m_events.Add(timed.ev);
						m_timedEvents.RemoveAt(i);
					}
					else
					{
						++i;
					}
				}
			}
		}

		/// <summary>
		/// Runs the queued events in order. Events that these add wait for the next frame.
		/// </summary>
		public void execute()
		{
			lock (m_lock)
			{
				List<Event> swap = m_executing;
				m_executing = m_events;
				m_events = swap;
			}
			foreach (Event ev in m_executing)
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
			m_executing.Clear();
		}

		public void clear()
		{
			lock (m_lock)
			{
				m_events.Clear();
				m_timedEvents.Clear();
			}
		}
	}
}
