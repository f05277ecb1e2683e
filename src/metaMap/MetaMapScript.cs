using System.Collections.Generic;

namespace metaMap
{
	/// <summary>
	/// Base of the meta map scripts that MetaMapScripts.createScript builds by class name from the map data.
	/// The scripts that are built are kept and run each frame of the world until the world is torn down.
	/// </summary>
	public class MetaMapScript
	{
		static List<MetaMapScript> s_scripts = new List<MetaMapScript>();

		protected Dictionary<string, object> m_data;

		public virtual void init(Dictionary<string, object> data)
		{
			m_data = data;
			s_scripts.Add(this);
		}

		/// <summary>
		/// A frame of the world, time in seconds since the last; a script overrides it to act.
		/// </summary>
		public virtual void update(float time)
		{
		}

		/// <summary>
		/// The world is torn down; a script overrides it to let go of what it made.
		/// </summary>
		public virtual void dispose()
		{
		}

		public static void Update(float time)
		{
			foreach (MetaMapScript script in s_scripts.ToArray())
			{
				script.update(time);
			}
		}

		public static void Dispose()
		{
			foreach (MetaMapScript script in s_scripts.ToArray())
			{
				script.dispose();
			}
			s_scripts.Clear();
		}
	}
}
