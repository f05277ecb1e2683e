/*
 * Runs a set of jobs that depend on each other by type and reports the elapsed time once all of
 * them finish. AddJob gives each job a back-reference to the batch, but only before Start. Start
 * asks every pending job to begin. Each finished job calls OnJobComplete, which records its type
 * and calls Start again, so jobs whose dependencies are now met can begin.
 */
using System;
using System.Collections.Generic;
using static title.ProgressBar;

namespace utils
{
	public class Batch
	{
		public delegate void OnReady(long durationMs);

		private DateTime m_startTime;
		private bool m_started;
		private string m_name;
		private List<BatchJob> m_jobs = new List<BatchJob>();
		/// <summary>
		/// Job types are stored rather than instances, so a dependency on a type is met once any
		/// job of that type completes.
		/// </summary>
		private List<Type> m_complete = new List<Type>();
		
		public OnReady onComplete;

		public Batch(string name)
		{
			m_name = name;
			m_startTime = DateTime.UtcNow;
		}

		public string name
		{
			get { return m_name; }
		}

		public long elapsedTimeMilliseconds
		{
			get{ return (long)(DateTime.UtcNow - m_startTime).TotalMilliseconds; }
		}

		public void AddJob(BatchJob job)
		{
			if(!m_started && !m_jobs.Contains(job))
			{
				job.batch = this;
				m_jobs.Add (job);
			}
		}

		public void OnJobComplete(BatchJob job)
		{
			m_jobs.Remove(job);
			m_complete.Add (job.GetType());
			
			if(m_jobs.Count == 0)
			{
				m_jobs = null;
				m_complete = null;
				m_started = false;
				
				// Duration is counted from construction, not from the first Start.
				long durationMs = elapsedTimeMilliseconds;

				if(onComplete != null)
					onComplete.Invoke(durationMs);
			}
			else
			{
				Start ();
			}
		}
		
		public bool IsJobComplete(Type type)
		{
			return m_complete.Contains (type);
		}

		public void Start()
		{
			m_started = true;

			// Iterates over a copy because a job may finish inside its own Start and remove itself
			// from m_jobs through OnJobComplete.
			List<BatchJob> targets = new List<BatchJob>(m_jobs);

			foreach(BatchJob job in targets) {
				job.Start();
			}
		}
	}
}
