using System;
using System.Collections.Generic;

using settings;
using world;

/// <summary>
/// The news the player has not looked at yet, kept in the player blob under "pn"
/// (Player.PLAYER_NEWS_DATA) as category (as int, a string key) -> list of item ids. Badges count
/// it; looking at an item invalidates its entry.
/// </summary>
public class NewsData
{
	private Dictionary<NewsCategory, List<NewsEntry>> m_entries = new Dictionary<NewsCategory, List<NewsEntry>>();

	public NewsData(object blob)
	{
		Dictionary<string, object> data = blob as Dictionary<string, object>;
		if (data == null)
		{
			return;
		}

		foreach (KeyValuePair<string, object> kvp in data)
		{
			NewsCategory category = (NewsCategory)int.Parse(kvp.Key);
			foreach (object id in (List<object>)kvp.Value)
			{
				NewsEntry entry = new NewsEntry();
				entry.Category = category;
				entry.init(id.ToString());
				entries(category).Add(entry);
			}
		}
	}

	public object save()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		foreach (KeyValuePair<NewsCategory, List<NewsEntry>> kvp in m_entries)
		{
			List<object> ids = new List<object>();
			foreach (NewsEntry entry in kvp.Value)
			{
				if (entry.Valid)
				{
					ids.Add(entry.Id);
				}
			}
			if (ids.Count > 0)
			{
				data[((int)kvp.Key).ToString()] = ids;
			}
		}
		return data;
	}

	private List<NewsEntry> entries(NewsCategory category)
	{
		List<NewsEntry> list;
		if (!m_entries.TryGetValue(category, out list))
		{
			list = new List<NewsEntry>();
			m_entries[category] = list;
		}
		return list;
	}

	/// <summary>
	/// Adds the news unless the same item already has news of that category.
	/// </summary>
	public void addEntry(NewsEntry entry, Player player)
	{
		if (getEntry(entry.Category, entry.Id) == null)
		{
			entries(entry.Category).Add(entry);
		}
	}

	public NewsEntry getEntry(NewsCategory category, string id)
	{
		foreach (NewsEntry entry in entries(category))
		{
			if (entry.Id == id)
			{
				return entry;
			}
		}
		return null;
	}

	public bool hasValidEntry(NewsCategory category, string id, Player player)
	{
		NewsEntry entry = getEntry(category, id);
		return entry != null && entry.isCountable(player);
	}

	/// <summary>
	/// The item has been looked at: its news goes.
	/// </summary>
	public void invalidateEntry(NewsCategory category, string id)
	{
		NewsEntry entry = getEntry(category, id);
		if (entry != null)
		{
			entry.Valid = false;
			entries(category).Remove(entry);
		}
	}

	/// <summary>
	/// The item is being shown: news that no longer counts (nothing left to see) is dropped.
	/// </summary>
	public void executeEntry(NewsCategory category, string id)
	{
		NewsEntry entry = getEntry(category, id);
		Player player = Player.getPlayer(UserSerialization.ELocation.Home);
		if (entry != null && !entry.isCountable(player))
		{
			entries(category).Remove(entry);
		}
	}

	public int getCount(NewsCategory category)
	{
		Player player = Player.getPlayer(UserSerialization.ELocation.Home);
		int count = 0;
		foreach (NewsEntry entry in entries(category))
		{
			if (entry.isCountable(player))
			{
				++count;
			}
		}
		return count;
	}

	/// <summary>
	/// News about the objects of one store tab.
	/// </summary>
	public int getCount(NewsCategory category, string tab)
	{
		Player player = Player.getPlayer(UserSerialization.ELocation.Home);
		int count = 0;
		foreach (NewsEntry entry in entries(category))
		{
			if (entry.isCountable(player) && ObjectTemplate.Templates.ContainsKey(entry.Id) && ObjectTemplate.Templates[entry.Id].Tab == tab)
			{
				++count;
			}
		}
		return count;
	}

	/// <summary>
	/// News about one mech: entries keyed for it (component id and mech id), and components in the
	/// inventory that it can take.
	/// </summary>
	public int getCount(NewsCategory category, Mech mech)
	{
		if (mech == null)
		{
			return 0;
		}

		Player player = Player.getPlayer(UserSerialization.ELocation.Home);
		int count = 0;
		foreach (NewsEntry entry in entries(category))
		{
			if (!entry.isCountable(player))
			{
				continue;
			}

			if (entry.Id.EndsWith(mech.Id) && ComponentTemplate.ComponentTemplates.ContainsKey(entry.Id.Substring(0, entry.Id.Length - mech.Id.Length)))
			{
				++count;
			}
			else if (ComponentTemplate.ComponentTemplates.ContainsKey(entry.Id) && !ComponentTemplate.ComponentTemplates[entry.Id].isCertLocked(mech.Id))
			{
				++count;
			}
		}
		return count;
	}
}
