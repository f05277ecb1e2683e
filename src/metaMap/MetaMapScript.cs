using System.Collections.Generic;

namespace metaMap
{
	/// <summary>
	/// Base of the meta map scripts that MetaMapScripts.createScript builds by class name from the map data.
	/// </summary>
	public class MetaMapScript
	{
		protected Dictionary<string, object> m_data;

		public virtual void init(Dictionary<string, object> data)
		{
			m_data = data;
		}
	}
}
