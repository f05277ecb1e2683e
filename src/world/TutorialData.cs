using System;
using System.Collections.Generic;

using world;

/// <summary>
/// The tutorial's progress, kept in the player blob under "t" (Player.PLAYER_TUTORIAL): the ids of
/// the tutorial steps done ("d") and of those waiting to be shown ("p"). Step ids are plain ints:
/// the numbered steps of the config's sequences and the named ones below.
/// </summary>
public class TutorialData
{
	public const int CombatInitialTargetIntro = 100;
	public const int CommandRankDrill = 101;
	public const int ComplexIntroMeta = 102;
	public const int TimerMetaIntro = 103;
	public const int GetMoreMechsMeta = 104;
	public const int SecondRigIntro = 105;

	public static class Steps
	{
		public const int ADD_PROMPT = 106;
	}

	public static class EType
	{
		public const int NameAndColor = 107;
	}

	private const string DONE = "d";
	private const string PENDING = "p";

	private List<int> m_done = new List<int>();
	private List<int> m_pending = new List<int>();

	public TutorialData()
	{
	}

	public TutorialData(object blob)
	{
		Dictionary<string, object> data = blob as Dictionary<string, object>;
		if (data != null)
		{
			m_done = readIds(data, DONE);
			m_pending = readIds(data, PENDING);
		}
	}

	private static List<int> readIds(Dictionary<string, object> data, string key)
	{
		List<int> ids = new List<int>();
		if (data.ContainsKey(key) && data[key] is List<object>)
		{
			foreach (object o in (List<object>)data[key])
			{
				ids.Add(Convert.ToInt32(o));
			}
		}
		return ids;
	}

	public object save()
	{
		return new Dictionary<string, object>
		{
			{ DONE, m_done.ConvertAll<object>(i => i) },
			{ PENDING, m_pending.ConvertAll<object>(i => i) }
		};
	}

	public bool isDone(int id)
	{
		return m_done.Contains(id);
	}

	public bool hasPending(int id)
	{
		return m_pending.Contains(id);
	}

	/// <summary>
	/// Marks the step done, which also takes it off the pending list, and tells the server the
	/// tutorial's progress with the player's state (as the world does after the inbox); saveNow
	/// writes the player to the local cache at once.
	/// </summary>
	public void complete(int id, bool saveNow)
	{
		m_pending.Remove(id);
		if (!m_done.Contains(id))
		{
			m_done.Add(id);
		}

		Player player = Player.getPlayer(UserSerialization.ELocation.Home);
		rpc.User.update_from_inbox(null, utils.TimeUtils.getServerTime(), player.resources(), player.Tier.Points, save(), player.Rating);

		if (saveNow)
		{
			UserSerialization.savePlayerForCache();
		}
	}

	/// <summary>
	/// Queues a step to be shown; a step already done is not queued again.
	/// </summary>
	public void addPending(int id, bool saveNow)
	{
		if (!m_done.Contains(id) && !m_pending.Contains(id))
		{
			m_pending.Add(id);
		}

		if (saveNow)
		{
			UserSerialization.savePlayerForCache();
		}
	}

	/// <summary>
	/// The rig market opens once the tutorial has sent the player to get more mechs.
	/// </summary>
	public bool isMarketOpen()
	{
		return isDone(GetMoreMechsMeta);
	}
}
