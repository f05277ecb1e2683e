using System.Collections.Generic;

namespace tutorial
{
	/// <summary>
	/// One step of a tutorial sequence, made from its entry of the sequence data. init runs when the
	/// step starts, update each frame until it returns true, deinit when the step ends.
	/// </summary>
	public class Action
	{
		protected Dictionary<string, object> m_data;

		public Action(Dictionary<string, object> data)
		{
			m_data = data;
		}

		public virtual void init()
		{
		}

		/// <summary>
		/// A step that waits for nothing is done on its first update.
		/// </summary>
		public virtual bool update(float time)
		{
			return true;
		}

		public virtual void deinit()
		{
		}

		/// <summary>
		/// The sequence is killed while this step runs: it lets go of what it holds.
		/// </summary>
		public virtual void dispose()
		{
		}

		/// <summary>
		/// Whether this step hands what it holds on to the step that follows it; by default it
		/// does not.
		/// </summary>
		public virtual bool use(Action other)
		{
			return false;
		}
	}
}
