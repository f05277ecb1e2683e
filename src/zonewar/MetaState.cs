using System;
using System.Collections.Generic;
using utils;

namespace zonewar
{
	/// <summary>
	/// One state of the zone war's schedule (schedule, lobby, placement, active, endround,
	/// inactive). It lasts until its end time: the server's ("e" of the state's data, in server
	/// seconds) or, when the client enters it itself, Duration seconds from then; update then
	/// names the next state. A state without an end time (a negative Duration) lasts until the
	/// server moves the war on.
	/// </summary>
	public abstract class MetaState
	{
		protected long m_end = -1;

		/// <summary>The state's key in ZoneWarState.</summary>
		protected abstract string Key { get; }

		/// <summary>The key of the state that follows when the time is up.</summary>
		protected abstract string Next { get; }

		/// <summary>How long the state lasts when the client enters it itself; negative for no end.</summary>
		protected abstract int Duration { get; }

		public virtual void init(Dictionary<string, object> data)
		{
			if (data != null)
			{
				m_end = data.ContainsKey("e") ? Convert.ToInt64(data["e"]) : -1;
			}
			else
			{
				m_end = Duration >= 0 ? TimeUtils.getServerTime() + Duration : -1;
			}
		}

		public virtual void dispose()
		{
			m_end = -1;
		}

		/// <summary>
		/// The key of the state the war is in now: this one's, or the next once the time is up.
		/// </summary>
		public virtual string update(float time)
		{
			if (m_end >= 0 && TimeUtils.getServerTime() >= m_end)
				return Next;
			return Key;
		}

		/// <summary>
		/// The time left, formatted; empty for a state without an end time.
		/// </summary>
		public string getRemainingTime()
		{
			if (m_end < 0)
				return string.Empty;
			return TimeUtils.format(Math.Max(0, m_end - TimeUtils.getServerTime()));
		}

		public string getHint()
		{
			return Localizer.lookup("ui", "zonewar_hint_" + Key);
		}

		public View getView(ZoneWarScreenController controller)
		{
			return new View(controller, this);
		}

		/// <summary>
		/// The round to show, from the rounds ended so far: the one being fought.
		/// </summary>
		public virtual int getRound(int round)
		{
			return round + 1;
		}

		/// <summary>
		/// A member takes part once placed on the map.
		/// </summary>
		public virtual bool isMemberActive(int id, ZoneWarState state)
		{
			return state.hasMemberPosition(id);
		}

		/// <summary>
		/// A press on a hex; only the placement acts on it.
		/// </summary>
		public virtual void hexClicked(int x, int y)
		{
		}

		public ZoneWarHexState getCurrentHexState(int x, int y)
		{
			return ZoneWarManager.Instance.State.HexStates(x, y);
		}
	}
}
