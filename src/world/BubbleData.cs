/*
 * Stores seen flags as bits of one 32-bit integer that is loaded and saved as that number; setSeen
 * and reset mask the id to 0–31, so id 33 acts on bit 1.
 */
using System;

using U = UnityEngine;

using utils;
using settings;

namespace world
{
	public class BubbleData
	{
		private Int32 m_data;

		public BubbleData()
		{
		}

		public void load(object data)
		{
			m_data = Int32.Parse(data.ToString());
		}

		public object save()
		{
			return m_data;
		}
		
		public bool hasSeen(int id)
		{
			return ((m_data & (1 << id)) != 0);
		}

		public void setSeen(int id)
		{
			m_data |= (1 << (id & 31));
		}

		public void reset(int id)
		{
			m_data &= ~(1 << (id & 31));
		}

		public void reset()
		{
			m_data = 0;
		}

	}
}
