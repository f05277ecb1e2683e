using System;
using System.Collections.Generic;

using settings;
using utils;

/// <summary>
/// The defense rewards the base has earned, kept in the player blob under "rw"
/// (Player.PLAYER_REWARDS): merit template id -> times earned. Rewards earned since the player last
/// saw them are shown once at home.
/// </summary>
public class RewardsData
{
	private Dictionary<string, object> m_counts = new Dictionary<string, object>();
	private List<MeritTemplate> m_new = new List<MeritTemplate>();

	public RewardsData(object blob)
	{
		if (blob is Dictionary<string, object>)
		{
			m_counts = (Dictionary<string, object>)blob;
		}
	}

	public object save()
	{
		return m_counts;
	}

	public int count(string id)
	{
		return m_counts.ContainsKey(id) ? Convert.ToInt32(m_counts[id]) : 0;
	}

	/// <summary>
	/// Counts each defense reward the invasion's data names.
	/// </summary>
	public void addFromInvasion(Dictionary<string, object> invasionData)
	{
		float multiplier = 0f;
		foreach (MeritTemplate template in MeritTemplate.getDefenseTemplates(invasionData, ref multiplier))
		{
			string id = template.Id.ToString();
			m_counts[id] = count(id) + 1;
			m_new.Add(template);
		}
	}

	/// <summary>
	/// Tells the player of the rewards earned since last shown, in one popup.
	/// </summary>
	public void createUI()
	{
		if (m_new.Count == 0)
		{
			return;
		}

		string text = "";
		foreach (MeritTemplate template in m_new)
		{
			if (text.Length > 0)
			{
				text += "\n";
			}
			text += template.Locale;
		}
		m_new.Clear();

		Engine.LayerManager.Current.addLayer(new Engine.PopupLayer(text, Engine.PopupLayer.EType.Ok));
	}
}
