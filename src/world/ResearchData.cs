using System;
using System.Collections.Generic;

using settings;
using utils;
using world;
using UI;

/// <summary>
/// The research the player has running, kept in the player blob under "rs"
/// (Player.PLAYER_RESEARCH): key -> start time (server seconds). A component slot's research is
/// keyed "mechId:slot:levelIndex" and lasts that level's UpgradeTime (levelIndex -1, the slot's
/// unlock, lasts the slot's own UpgradeTime); a support power's is keyed by the power template id
/// and lasts the template's UpgradeTime.
/// </summary>
public class ResearchData
{
	private Player m_player;
	private Dictionary<string, object> m_research = new Dictionary<string, object>();

	public ResearchData(Player player, object blob)
	{
		m_player = player;
		if (blob is Dictionary<string, object>)
		{
			m_research = (Dictionary<string, object>)blob;
		}
	}

	public object save()
	{
		return m_research;
	}

	private static string key(BalanceSettings.LoadoutSlot slot, string mechId, int levelIndex)
	{
		return mechId + ":" + slot.Name + ":" + levelIndex;
	}

	private static int duration(BalanceSettings.LoadoutSlot slot, int levelIndex)
	{
		if (levelIndex < 0 || slot.Levels == null || levelIndex >= slot.Levels.Length)
		{
			return slot.UpgradeTime;
		}
		return slot.Levels[levelIndex].UpgradeTime;
	}

	/// <summary>
	/// Seconds left and share still to go (1 at the start); -1 when there is no such research.
	/// </summary>
	private long remaining(string id, int time, out float percent)
	{
		percent = 0f;
		if (!m_research.ContainsKey(id))
		{
			return -1;
		}

		long end = Convert.ToInt64(m_research[id]) + time;
		long left = Math.Max(0, end - TimeUtils.getServerTime());
		percent = time > 0 ? (float)left / time : 0f;
		return left;
	}

	public long getRemainingUpgradeTime(BalanceSettings.LoadoutSlot slot, string mechId, int levelIndex, out float percent)
	{
		return remaining(key(slot, mechId, levelIndex), duration(slot, levelIndex), out percent);
	}

	public long getRemainingUpgradeTime(PowerTemplate template)
	{
		float percent;
		return remaining(template.Id, template.UpgradeTime, out percent);
	}

	/// <summary>
	/// Starts the slot's research now; one without an UpgradeTime is complete at once.
	/// </summary>
	public void startUpgrade(BalanceSettings.LoadoutSlot slot, string mechId, int levelIndex)
	{
		if (duration(slot, levelIndex) > 0)
		{
			m_research[key(slot, mechId, levelIndex)] = TimeUtils.getServerTime();
			return;
		}
		completeUpgrade(slot, mechId, levelIndex, false);
	}

	/// <summary>
	/// Ends the slot's research (bribed when paid to finish early): the mech's slot rises to the
	/// level researched (level index + 2, the unlock giving level 1), and the server is told the
	/// research that ran has ended. saveNow writes the player to the local cache.
	/// </summary>
	public void completeUpgrade(BalanceSettings.LoadoutSlot slot, string mechId, int levelIndex, bool bribed, bool saveNow = false)
	{
		int typeIndex = Player.getComponentTypeIndex(slot.Name);
		if (m_research.Remove(key(slot, mechId, levelIndex)))
		{
			rpc.Mechs.upgradeSlot(mechId, typeIndex, levelIndex + 2, m_player.resources(), m_player.Tier.Points, TimeUtils.getServerTime());
		}

		if (m_player.MechData.getComponentSlotLevel(mechId, typeIndex) < levelIndex + 2)
		{
			m_player.MechData.setComponentSlotLevel(mechId, typeIndex, levelIndex + 2);
		}

		if (saveNow)
		{
			UserSerialization.savePlayerForCache();
		}
	}

	/// <summary>
	/// Ends the power's research: the power is the player's. False when it was not being researched.
	/// </summary>
	public bool completeUpgrade(PowerTemplate template, bool bribed)
	{
		if (!m_research.Remove(template.Id))
		{
			return false;
		}

		m_player.addToInventory(template.Id, 1);
		return true;
	}

	/// <summary>
	/// Tells the screens that a mech's loadout slot has risen a level: the loadout, and the research
	/// page that holds the slot's level (its unlock, levelIndex -1, the slot itself).
	/// </summary>
	public void informAboutComponentSlotUpgrade(BalanceSettings.LoadoutSlot slot, int levelIndex)
	{
		if (UIDispatcher.Instance != null && UIDispatcher.Instance.OnMechLoadoutChanged != null)
		{
			UIDispatcher.Instance.OnMechLoadoutChanged();
		}
		if (UIDispatcher.Instance != null && UIDispatcher.Instance.OnRefreshTierPage != null)
		{
			UIDispatcher.Instance.OnRefreshTierPage(levelIndex < 0 ? (object)slot : slot.Levels[levelIndex]);
		}
	}

	/// <summary>
	/// Research whose time has run out is completed.
	/// </summary>
	public void updateTimers()
	{
		long now = TimeUtils.getServerTime();
		foreach (string id in new List<string>(m_research.Keys))
		{
			string[] parts = id.Split(':');
			if (parts.Length == 3)
			{
				BalanceSettings.LoadoutSlot slot = BalanceSettings.getLoadoutSlot(parts[1]);
				int levelIndex = int.Parse(parts[2]);
				if (Convert.ToInt64(m_research[id]) + duration(slot, levelIndex) <= now)
				{
					completeUpgrade(slot, parts[0], levelIndex, false);
					informAboutComponentSlotUpgrade(slot, levelIndex);
				}
			}
			else if (PowerTemplate.PowerTemplates.ContainsKey(id))
			{
				PowerTemplate template = PowerTemplate.PowerTemplates[id];
				if (Convert.ToInt64(m_research[id]) + template.UpgradeTime <= now)
				{
					completeUpgrade(template, false);
				}
			}
		}
	}
}
