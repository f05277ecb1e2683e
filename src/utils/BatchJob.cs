/*
 * Base class for one unit of work in a Batch. Start runs Perform at most once, and only when every
 * dependency type is already recorded as complete in the batch; it first adds the class name to
 * the progress bar. A subclass must call OnComplete when its work is done, which removes that name
 * and notifies the batch.
 */
using System;
using System.Collections.Generic;
using static title.ProgressBar;

namespace utils
{
	public abstract class BatchJob
	{
		private Batch m_batch;
		private bool m_started;
		
		public abstract void Perform();
		
		private List<Type> m_dependencies = new List<Type>();
		
		protected BatchJob()
		{
		}

		public void AddDependency(Type jobType)
		{
			if(!m_dependencies.Contains(jobType)) {
				m_dependencies.Add(jobType);
			}
		}

		public Batch batch
		{
			set { m_batch = value; }
		}

		protected void OnComplete()
		{
			string name = GetType().Name;
			
			title.ProgressBar.Batch.Remove(name);
			m_batch.OnJobComplete(this);
		}
		
		public void Start()
		{
			if(!m_started)
			{
				bool satisified = true;

				foreach(Type type in m_dependencies)
				{
					satisified = m_batch.IsJobComplete(type);
				
					if(!satisified)
						break;
				}
			
				if(satisified)
				{
					m_started = true;

					string name = GetType().Name;
				
					title.ProgressBar.Batch.Add(name);
					Perform ();
				}
			}
		}
	}
}
