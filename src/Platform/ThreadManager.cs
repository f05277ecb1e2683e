using System;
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

		public class ThreadHandle
		{
			private volatile bool m_active = true;
			internal Thread m_thread;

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
				Thread.Sleep(milliseconds);
			}

			/// <summary>
			/// Tells the method to end and waits for it; false when it did not end in time.
			/// </summary>
			public bool Stop()
			{
				m_active = false;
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
			thread.Start();
			return handle;
		}
	}
}
