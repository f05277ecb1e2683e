using System.Collections.Generic;
using UnityEngine;

namespace zonewar
{
	/// <summary>
	/// One hex of the zone war map: the members standing on it, by alliance. A member stands on
	/// one hex at most (ZoneWarState clears the others when it places one).
	/// </summary>
	public class ZoneWarHexState
	{
		private Dictionary<string, List<int>> m_members = new Dictionary<string, List<int>>();

		/// <summary>
		/// True when the member was not on the hex before.
		/// </summary>
		public bool addMember(string alliance, int id)
		{
			if (hasMember(id))
				return false;
			string key = alliance ?? string.Empty;
			if (!m_members.ContainsKey(key))
				m_members[key] = new List<int>();
			m_members[key].Add(id);
			return true;
		}

		public void removeMember(int id)
		{
			foreach (List<int> members in m_members.Values)
			{
				members.Remove(id);
			}
		}

		/// <summary>
		/// True when there was a member to remove.
		/// </summary>
		public bool removeAllMembers()
		{
			bool any = anyMembers();
			m_members.Clear();
			return any;
		}

		/// <summary>
		/// Removes the members whose id is not in ids; true when one was removed.
		/// </summary>
		public bool removeNotExisting(List<int> ids)
		{
			bool changed = false;
			foreach (List<int> members in m_members.Values)
			{
				if (members.RemoveAll(id => !ids.Contains(id)) > 0)
					changed = true;
			}
			return changed;
		}

		public bool hasMember(int id)
		{
			foreach (List<int> members in m_members.Values)
			{
				if (members.Contains(id))
					return true;
			}
			return false;
		}

		public bool anyMembers()
		{
			foreach (List<int> members in m_members.Values)
			{
				if (members.Count > 0)
					return true;
			}
			return false;
		}

		/// <summary>
		/// The alliance of the members on the hex (the one with most of them), or null when no one
		/// stands on it.
		/// </summary>
		public string getOwningAlliance()
		{
			string owner = null;
			int count = 0;
			foreach (KeyValuePair<string, List<int>> kvp in m_members)
			{
				if (kvp.Value.Count > count)
				{
					owner = kvp.Key;
					count = kvp.Value.Count;
				}
			}
			return owner;
		}

		/// <summary>
		/// The share (0 to 1) of the members on this hex that members standing on hex (x, y) have
		/// attacked; 0 for an empty hex.
		/// </summary>
		public float getPercentAttacked(int x, int y)
		{
			ZoneWarState state = ZoneWarManager.Instance.State;
			int members = 0;
			int attacked = 0;
			foreach (List<int> ids in m_members.Values)
			{
				foreach (int id in ids)
				{
					members++;
					List<int> attackers = state.getAttackers(id);
					if (attackers != null && attackers.Exists(a => state.getMemberPosition(a) == new Vector2(x, y)))
						attacked++;
				}
			}
			return members == 0 ? 0f : (float)attacked / members;
		}
	}
}
