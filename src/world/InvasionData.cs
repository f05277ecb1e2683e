using System;
using System.Collections.Generic;

namespace world
{
	/// <summary>
	/// The resources each invasion of the base took, kept in the player blob under "kid"
	/// (Player.PLAYER_INVASION_DATA): transaction id -> resources lost, so the inbox shows the
	/// losses as they were applied.
	/// </summary>
	public class InvasionData
	{
		private Dictionary<string, object> m_data = new Dictionary<string, object>();

		public InvasionData(object blob)
		{
			if (blob is Dictionary<string, object>)
			{
				m_data = (Dictionary<string, object>)blob;
			}
		}

		public object save()
		{
			return m_data;
		}

		public bool Has(string id)
		{
			return m_data.ContainsKey(id);
		}

		public int[] Get(string id)
		{
			List<object> list = m_data[id] as List<object>;
			if (list == null)
			{
				return (int[])m_data[id];
			}
			return list.ConvertAll<int>(o => Convert.ToInt32(o)).ToArray();
		}

		public void Set(string id, int[] resources)
		{
			m_data[id] = resources;
		}
	}
}
