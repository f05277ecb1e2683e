using System;
using System.Collections.Generic;

/// <summary>
/// Items given to the player and not claimed yet, kept in the player blob under "gd"
/// (Player.PLAYER_GIFTS): item template id -> count, in two lists: gifts claimed in the store
/// ("s", store true) and the others ("o").
/// </summary>
public class GiftData
{
	private const string STORE = "s";
	private const string OTHER = "o";

	private Dictionary<string, object> m_store = new Dictionary<string, object>();
	private Dictionary<string, object> m_other = new Dictionary<string, object>();

	public GiftData(object blob)
	{
		Dictionary<string, object> data = blob as Dictionary<string, object>;
		if (data != null)
		{
			if (data.ContainsKey(STORE))
			{
				m_store = (Dictionary<string, object>)data[STORE];
			}
			if (data.ContainsKey(OTHER))
			{
				m_other = (Dictionary<string, object>)data[OTHER];
			}
		}
	}

	public object save()
	{
		return new Dictionary<string, object>
		{
			{ STORE, m_store },
			{ OTHER, m_other }
		};
	}

	private Dictionary<string, object> gifts(bool store)
	{
		return store ? m_store : m_other;
	}

	public int getPending(string id, bool store)
	{
		Dictionary<string, object> list = gifts(store);
		return list.ContainsKey(id) ? Convert.ToInt32(list[id]) : 0;
	}

	public bool anyPending(bool store)
	{
		foreach (KeyValuePair<string, object> kvp in gifts(store))
		{
			if (Convert.ToInt32(kvp.Value) > 0)
			{
				return true;
			}
		}
		return false;
	}

	public void addPending(string id, bool store)
	{
		gifts(store)[id] = getPending(id, store) + 1;
	}

	/// <summary>
	/// Claims one gift of the item; the entry goes once none is left.
	/// </summary>
	public void removePending(string id, bool store)
	{
		int count = getPending(id, store) - 1;
		if (count > 0)
		{
			gifts(store)[id] = count;
		}
		else
		{
			gifts(store).Remove(id);
		}
	}
}
