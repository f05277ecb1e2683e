using System;
using System.Collections.Generic;
using System.Threading;

namespace Platform
{
	/// <summary>
	/// The game's worker threads (the fight's AI, world.AIProcess): a method runs on a thread of its
	/// own with a handle, and goes on while the handle is Active; Stop ends it.
	/// </summary>
	public class ThreadManager
	{
		// How long Stop waits for the method to end, in milliseconds.
		private const int STOP_TIMEOUT = 2000;

		// The threads started and not stopped.
		private static readonly List<ThreadHandle> s_handles = new List<ThreadHandle>();

		public class ThreadHandle
		{
			private volatile bool m_active = true;
			internal Thread m_thread;
			private readonly object m_lock = new object();
			// How often the thread went to sleep, and whether it is to skip its next one.
			private long m_sleeps;
			private bool m_wake;

			/// <summary>
			/// False once Stop was asked: the method is to return.
			/// </summary>
			public bool Active
			{
				get { return m_active; }
			}

			/// <summary>
			/// Lets the thread wait, when it has nothing to do.
			/// </summary>
			public void Sleep(int milliseconds)
			{
				lock (m_lock)
				{
					m_sleeps++;
					Monitor.PulseAll(m_lock);
					if (!m_wake)
					{
						Monitor.Wait(m_lock, milliseconds);
					}
					m_wake = false;
				}
			}

			/// <summary>
			/// Wakes the thread and waits until it has made a whole pass and waits again, with
			/// nothing left to do.
			/// </summary>
			internal void WaitForIdle()
			{
				lock (m_lock)
				{
					long target = m_sleeps + 2;
					while (m_active && m_sleeps < target && m_thread.IsAlive)
					{
						m_wake = true;
						Monitor.PulseAll(m_lock);
						Monitor.Wait(m_lock, 100);
					}
				}
			}

			/// <summary>
			/// Tells the method to end and waits for it; false when it did not end in time.
			/// </summary>
			public bool Stop()
			{
				m_active = false;
				lock (s_handles)
				{
					s_handles.Remove(this);
				}
				if (m_thread == null || m_thread == Thread.CurrentThread)
				{
					return true;
				}
				return m_thread.Join(STOP_TIMEOUT);
			}
		}

		/// <summary>
		/// Runs method on a new background thread (named name, when given) and hands back its
		/// handle.
		/// </summary>
		public static ThreadHandle StartThreadForMethod(Action<ThreadHandle> method, string name)
		{
			ThreadHandle handle = new ThreadHandle();
			Thread thread = new Thread(() => method(handle));
			thread.IsBackground = true;
			if (name != null)
			{
				thread.Name = name;
			}
			handle.m_thread = thread;
			lock (s_handles)
			{
				s_handles.Add(handle);
			}
			thread.Start();
			return handle;
		}

		/// <summary>
		/// Waits until every worker thread has done the work that was handed to it and waits
		/// for more. A frame of the engine's stand-in lasts no real time, so the game's frame
		/// calls this where a device's frame would leave its workers the time to keep pace.
		/// </summary>
		public static void WaitForIdle()
		{
			ThreadHandle[] handles;
			lock (s_handles)
			{
				handles = s_handles.ToArray();
			}
			foreach (ThreadHandle handle in handles)
			{
				handle.WaitForIdle();
			}
		}
	}
}
