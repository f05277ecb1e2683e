using System;
using System.Collections.Generic;

using settings;
using utils;

/// <summary>
/// The defense rewards the base has earned, kept in the player blob under "rw"
/// (Player.PLAYER_REWARDS): merit template id -> times earned. Rewards earned since the player last
/// saw them are shown once at home (the attack log), and closing it pays the merits that their
/// invasions left pending in the transactions.
/// </summary>
public class RewardsData
{
	private Dictionary<string, object> m_counts = new Dictionary<string, object>();
	private List<MeritTemplate> m_new = new List<MeritTemplate>();
	private List<int> m_owed = new List<int>();
	private int m_attackerCommandRank = 1;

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
		m_attackerCommandRank = Math.Max(1, SettingsReader.getPossibleInt(invasionData, "cr"));
	}

	/// <summary>
	/// The invasion of that transaction left merits pending, paid once the player has seen them.
	/// </summary>
	public void owe(int transactionId)
	{
		m_owed.Add(transactionId);
	}

	/// <summary>
	/// Shows the rewards earned since last shown in the attack log; closing it collects them.
	/// </summary>
	public void createUI()
	{
		if (m_new.Count == 0)
		{
			return;
		}

		int rewards = 0;
		foreach (MeritTemplate template in m_new)
		{
			rewards |= 1 << template.Id;
		}
		m_new.Clear();

		world.ui.AttackLogController.CreateAttackLog(rewards, m_attackerCommandRank, collect);
	}

	/// <summary>
	/// Pays the pending merits of the invasions shown, and tells the server.
	/// </summary>
	private void collect()
	{
		world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
		foreach (int id in m_owed)
		{
			int merits = player.Transactions.getPending(id);
			if (merits > 0)
			{
				player.updateResources(world.Player.RESOURCE_INFLUENCE, merits, world.Player.EUpdateResourcesContext.DefenseReward, id.ToString());
			}
			player.Transactions.delete(id);
		}
		m_owed.Clear();
		rpc.User.update_from_inbox(null, TimeUtils.getServerTime(), player.resources(), player.Tier.Points, player.TutorialData.save(), player.Rating);
	}
}
