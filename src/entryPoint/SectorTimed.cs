using UnityEngine;
using Engine;
using metaMap;
using utils;

namespace entryPoint
{
	/// <summary>
	/// A sector state that lasts a while: claiming, scanning, cooldowns, operations. Its fields are
	/// the start time and the duration in seconds ("key,start,duration"). A timer wedge on the model
	/// shows the time spent; when the time is up, complete decides whether the state moves on at once
	/// (true) or after a server call sent with send (false).
	/// </summary>
	public class SectorTimed : SectorState
	{
		private const string TIMER_MATERIAL = "Meta2/Materials/SectorTimer";
		private const int TIMER_RENDER_QUEUE = 3010;

		private MetaMapTimer m_timer;
		private MetaMapTimerMesh m_timerMesh;
		private long m_duration;
		private bool m_restored;
		private bool m_completing;
		private bool m_done;

		public SectorTimed(int sectorId, string success, string failure) : base(sectorId, success, failure)
		{
			m_timer = new MetaMapTimer();
		}

		protected MetaMapTimer Timer
		{
			get
			{
				return m_timer;
			}
		}

		public override void deserialize(string[] data)
		{
			m_timer.start(readLong(data, 0, TimeUtils.getServerTime()));
			m_duration = readLong(data, 1, defaultDuration());
			m_restored = true;
		}

		public override string serialize()
		{
			return m_timer.StartTime + "," + getMatureTime();
		}

		public override State.EResult enter(object data)
		{
			m_completing = false;
			m_done = false;
			State.EResult result = base.enter(data);

			// Entered by a move that handed no fields over: the time starts now.
			if (!m_restored)
			{
				m_timer.start(now());
				m_duration = defaultDuration();
			}
			m_restored = false;
			return result;
		}

		public override void exit(Statemachine.EExitState exitState)
		{
			if (m_timerMesh != null)
			{
				m_timerMesh.Dispose();
				m_timerMesh = null;
			}
			base.exit(exitState);
		}

		public override State.EResult update(float time)
		{
			long currentTime = now();
			if (m_timerMesh != null)
			{
				long matureTime = getMatureTime();
				m_timerMesh.Update(matureTime > 0 ? 1f - (float)m_timer.delta(currentTime, matureTime) / matureTime : 1f);
			}

			if (m_done)
			{
				m_done = false;
				return State.EResult.ESuccess;
			}

			if (!m_completing && m_timer.complete(currentTime, getMatureTime()))
			{
				m_completing = true;
				if (complete(currentTime, false))
				{
					return State.EResult.ESuccess;
				}
			}
			return serverResult(time);
		}

		protected override void request()
		{
			m_completing = true;
			m_done = complete(now(), false);
		}

		/// <summary>
		/// Shows the time left; timed states with a choice add buttons.
		/// </summary>
		public override void click()
		{
			createTimedOptions();
		}

		/// <summary>
		/// The sector's menu, its body the time left, counted down while it is open.
		/// </summary>
		protected SectorOptions createTimedOptions()
		{
			SectorOptions options = createOptions(null);
			options.OnBodyText = getBodyText;
			return options;
		}

		/// <summary>
		/// The seconds the state lasts.
		/// </summary>
		protected virtual long getMatureTime()
		{
			return m_duration;
		}

		/// <summary>
		/// The duration of a state entered afresh, when no fields name it.
		/// </summary>
		protected virtual long defaultDuration()
		{
			return 0;
		}

		/// <summary>
		/// Called when the time is up (bribe false) or paid off (bribe true). True moves on at once;
		/// false waits for the call sent with send.
		/// </summary>
		protected virtual bool complete(long currentTime, bool bribe)
		{
			moveOn(Success);
			return false;
		}

		/// <summary>
		/// Ends the state now, as the player paid for.
		/// </summary>
		protected void bribe()
		{
			if (!m_completing)
			{
				m_completing = true;
				m_done = complete(now(), true);
			}
		}

		protected long timeLeft()
		{
			return m_timer.delta(now(), getMatureTime());
		}

		protected override void onModelLoaded(GameObject model)
		{
			base.onModelLoaded(model);

			if (m_timerMesh != null)
			{
				m_timerMesh.Dispose();
				m_timerMesh = null;
			}
			if (MaterialCache.getMaterial(TIMER_MATERIAL) != null)
			{
				m_timerMesh = new MetaMapTimerMesh(model, "Timer", TIMER_MATERIAL, getOutlineColor(), TIMER_RENDER_QUEUE);
			}
		}

		private string getBodyText()
		{
			return Localizer.lookup("meta", "sectorTimeLeft", Localizer.sub("value", TimeUtils.format(timeLeft())));
		}
	}
}
