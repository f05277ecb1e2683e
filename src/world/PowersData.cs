using System;
using System.Collections.Generic;

using UnityEngine;

using settings;
using utils;
using world;
using UI;

/// <summary>
/// The support powers the player has queued, kept in the player blob under "pw"
/// (Player.PLAYER_POWERS) as a list, one entry per power in queue order:
/// { "i": id, "t": power template, "s": state (Type), "m": time it is (or will be) built }.
/// The powers are built one after the other: the first not yet built is building (READY), those
/// behind it wait (QUEUED). Times are server times in seconds.
/// </summary>
public class PowersData
{
	public enum Type
	{
		QUEUED,
		READY,
		COMPLETE
	}

	/// <summary>
	/// The queue as a support structure shows it: each power's state, and the time left and share
	/// done of the one building (Percent 0 when none is).
	/// </summary>
	public class Status
	{
		public List<int> State = new List<int>();
		public float Percent;
		public long Time;
	}

	private const string ID = "i";
	private const string TEMPLATE = "t";
	private const string STATE = "s";
	private const string MATURE = "m";

	private List<object> m_powers = new List<object>();

	public PowersData(object blob)
	{
		if (blob is List<object>)
		{
			m_powers = (List<object>)blob;
		}
	}

	public object save()
	{
		return m_powers;
	}

	/********************************************************************************/
	private static int id(object power)
	{
		return Convert.ToInt32(((Dictionary<string, object>)power)[ID]);
	}

	private static Type state(object power)
	{
		return (Type)Convert.ToInt32(((Dictionary<string, object>)power)[STATE]);
	}

	private static PowerTemplate template(object power)
	{
		return PowerTemplate.PowerTemplates[((Dictionary<string, object>)power)[TEMPLATE].ToString()];
	}

	private static long matureTime(object power)
	{
		return Convert.ToInt64(((Dictionary<string, object>)power)[MATURE]);
	}

	private Dictionary<string, object> find(int powerId)
	{
		foreach (object power in m_powers)
		{
			if (id(power) == powerId)
			{
				return (Dictionary<string, object>)power;
			}
		}
		return null;
	}

	private int nextId()
	{
		int next = 1;
		foreach (object power in m_powers)
		{
			next = Math.Max(next, id(power) + 1);
		}
		return next;
	}

	/// <summary>
	/// Adds a power already built (bought outright).
	/// </summary>
	public void addPowerInstant(PowerTemplate powerTemplate)
	{
		m_powers.Add(new Dictionary<string, object>
		{
			{ ID, nextId() },
			{ TEMPLATE, powerTemplate.Id },
			{ STATE, (int)Type.COMPLETE },
			{ MATURE, TimeUtils.getServerTime() }
		});
	}

	/// <summary>
	/// Adds a power bought to the end of the build queue: it is built its template's BuildTime
	/// after the power before it (or from now, when none is building).
	/// </summary>
	public void addPower(PowerTemplate powerTemplate)
	{
		long start = TimeUtils.getServerTime();
		foreach (object power in m_powers)
		{
			if (state(power) != Type.COMPLETE)
			{
				start = Math.Max(start, matureTime(power));
			}
		}
		m_powers.Add(new Dictionary<string, object>
		{
			{ ID, nextId() },
			{ TEMPLATE, powerTemplate.Id },
			{ STATE, (int)Type.QUEUED },
			{ MATURE, start + powerTemplate.BuildTime }
		});
		updateTimers();
	}

	/// <summary>
	/// Powers whose time has come are built, and the next in the queue starts building.
	/// </summary>
	public void updateTimers()
	{
		long now = TimeUtils.getServerTime();
		foreach (object power in m_powers)
		{
			Type s = state(power);
			if (s == Type.COMPLETE)
			{
				continue;
			}

			Dictionary<string, object> data = (Dictionary<string, object>)power;
			if (matureTime(power) <= now)
			{
				data[STATE] = (int)Type.COMPLETE;
				if (UIDispatcher.Instance != null && UIDispatcher.Instance.OnPowerComplete != null)
				{
					UIDispatcher.Instance.OnPowerComplete(id(power));
				}
			}
			else
			{
				data[STATE] = (int)Type.READY;
				break;
			}
		}
	}

	/// <summary>
	/// Seconds until the power is built, counting the wait behind the powers before it.
	/// </summary>
	public long getMatureTime(int powerId)
	{
		Dictionary<string, object> power = find(powerId);
		if (power == null)
		{
			return 0;
		}
		return Math.Max(0, matureTime(power) - TimeUtils.getServerTime());
	}

	public long getRemainingTime(int powerId)
	{
		float remaining = 0f;
		return getRemainingTime(powerId, ref remaining);
	}

	/// <summary>
	/// Seconds left on the power's build; remaining gets the share of the build still to go.
	/// </summary>
	public long getRemainingTime(int powerId, ref float remaining)
	{
		Dictionary<string, object> power = find(powerId);
		if (power == null || state(power) == Type.COMPLETE)
		{
			remaining = 0f;
			return 0;
		}

		long left = Math.Max(0, matureTime(power) - TimeUtils.getServerTime());
		int buildTime = template(power).BuildTime;
		remaining = buildTime > 0 ? Mathf.Clamp01((float)left / buildTime) : 0f;
		return left;
	}

	/// <summary>
	/// The power at this place in the queue is built at once; those behind it move up by the time
	/// saved. The server is told, with the influence that the element charged for the time left.
	/// </summary>
	public void skipBuild(int powerId)
	{
		Dictionary<string, object> power = find(powerId);
		if (power == null || state(power) == Type.COMPLETE)
		{
			return;
		}

		long now = TimeUtils.getServerTime();
		long saved = matureTime(power) - now;
		int[] cost = CostUtils.createCosts(Settings.powerBribeCost((int)saved));
		int index = m_powers.IndexOf(power) + 1;

		power[STATE] = (int)Type.COMPLETE;
		power[MATURE] = now;
		moveUp(index, saved);

		updateTimers();
		Player home = Player.getPlayer(UserSerialization.ELocation.Home);
		rpc.Player.skip_power(powerId, cost, now, home.resources());
	}

	/// <summary>
	/// The power building or waiting is taken out of the queue for its refund (getRefund); those
	/// behind it move up by the time it still had to build. False when it is built or not queued.
	/// </summary>
	public bool cancelBuild(int powerId)
	{
		Dictionary<string, object> power = find(powerId);
		if (power == null || state(power) == Type.COMPLETE)
		{
			return false;
		}

		long now = TimeUtils.getServerTime();
		int[] refund = getRefund(powerId);
		int index = m_powers.IndexOf(power);
		m_powers.RemoveAt(index);
		moveUp(index, Math.Min(template(power).BuildTime, matureTime(power) - now));

		updateTimers();
		Player home = Player.getPlayer(UserSerialization.ELocation.Home);
		home.refund(refund);
		rpc.Player.cancel_power(powerId, now, home.resources());
		return true;
	}

	private void moveUp(int index, long saved)
	{
		for (int i = index; i < m_powers.Count; ++i)
		{
			Dictionary<string, object> next = (Dictionary<string, object>)m_powers[i];
			if (state(next) != Type.COMPLETE)
			{
				next[MATURE] = matureTime(next) - saved;
			}
		}
	}

	/// <summary>
	/// What cancelling the power gives back: its template's refund.
	/// </summary>
	public int[] getRefund(int powerId)
	{
		Dictionary<string, object> power = find(powerId);
		if (power == null)
		{
			return new int[Player.RESOURCE_COUNT];
		}
		return template(power).Refund();
	}

	/// <summary>
	/// The built powers that can be used now; when not interactable (shown only), the whole queue.
	/// </summary>
	public List<PowerTemplate> getReadyTemplates(bool interactable)
	{
		List<PowerTemplate> result = new List<PowerTemplate>();
		foreach (object power in m_powers)
		{
			if (!interactable || state(power) == Type.COMPLETE)
			{
				result.Add(template(power));
			}
		}
		return result;
	}

	/// <summary>
	/// A power used in a fight leaves the player: the first built one of that template.
	/// </summary>
	public void usePower(string templateId)
	{
		foreach (object power in m_powers)
		{
			if (state(power) == Type.COMPLETE && ((Dictionary<string, object>)power)[TEMPLATE].ToString() == templateId)
			{
				m_powers.Remove(power);
				return;
			}
		}
	}

	public void getStatus(Status status)
	{
		status.State.Clear();
		status.Percent = 0f;
		status.Time = 0;

		foreach (object power in m_powers)
		{
			Type s = state(power);
			status.State.Add((int)s);

			if (s == Type.READY)
			{
				float remaining = 0f;
				status.Time = getRemainingTime(id(power), ref remaining);
				status.Percent = 1f - remaining;
			}
		}
	}

	/// <summary>
	/// The support screen's element for the power at this place in the queue.
	/// </summary>
	public QueueElement createQueueItem(Transform parent, int index)
	{
		if (index >= m_powers.Count)
		{
			return new EmptyQueueElement(parent);
		}

		object power = m_powers[index];
		switch (state(power))
		{
			case Type.COMPLETE:
				return new ReadyQueueElement(parent, template(power), id(power));
			case Type.READY:
				return new BuildingQueueElement(parent, template(power), id(power));
			default:
				return new WaitingQueueElement(parent, template(power), id(power));
		}
	}

	/// <summary>
	/// The battle panel's element for the power at this place in the queue.
	/// </summary>
	public PVPQueueElement createPVPQueueItem(Transform parent, int index)
	{
		if (index >= m_powers.Count)
		{
			return new PVPEmptyQueueElement(parent);
		}

		object power = m_powers[index];
		switch (state(power))
		{
			case Type.COMPLETE:
				return new PVPReadyQueueElement(parent, template(power), id(power));
			case Type.READY:
				return new PVPBuildingQueueElement(parent, template(power), id(power));
			default:
				return new PVPWaitingQueueElement(parent, template(power), id(power));
		}
	}
}
