using System;
using System.Collections.Generic;

using settings;
using utils;

namespace world
{
	/// <summary>
	/// The player's objectives, kept in the player blob under "ob" (Player.PLAYER_OBJECTIVES) as
	/// objective id -> state: ObjectivesTemplate.TRACKING_INPROGRESS once it has triggered,
	/// TRACKING_DONE once its task is done (its reward then waits to be collected),
	/// TRACKING_COLLECT once collected. The home world checks them every second.
	/// </summary>
	public class ObjectivesData
	{
		private const float CHECK_INTERVAL = 1f;

		private Player m_player;
		private Dictionary<string, object> m_states = new Dictionary<string, object>();
		private float m_timeout;

		public ObjectivesData(Player player, object blob)
		{
			m_player = player;
			if (blob is Dictionary<string, object>)
			{
				m_states = (Dictionary<string, object>)blob;
			}
		}

		public object save()
		{
			return m_states;
		}

		public void update(float time)
		{
			m_timeout -= time;
			if (m_timeout > 0f || ObjectivesTemplate.Templates == null)
			{
				return;
			}
			m_timeout = CHECK_INTERVAL;

			long now = TimeUtils.getServerTime();
			foreach (ObjectivesTemplate template in ObjectivesTemplate.Templates)
			{
				string id = template.Id.ToString();
				if (!m_states.ContainsKey(id))
				{
					if (template.willTrigger(null))
					{
						m_states[id] = ObjectivesTemplate.TRACKING_INPROGRESS;
						rpc.Objectives.in_progress(id, true, now);
						updated();
					}
				}
				else if (m_states[id].ToString() == ObjectivesTemplate.TRACKING_INPROGRESS && template.complete(m_player))
				{
					m_states[id] = ObjectivesTemplate.TRACKING_DONE;
					rpc.Objectives.done(id, now);
					updated();
				}
			}
		}

		/// <summary>
		/// The objective's state, null before it has triggered.
		/// </summary>
		public string getState(ObjectivesTemplate template)
		{
			object state;
			return m_states.TryGetValue(template.Id.ToString(), out state) ? state.ToString() : null;
		}

		/// <summary>
		/// Collects a done objective's reward: paid to the player (giveRewards), then on the server,
		/// which compares the resources; its state becomes TRACKING_COLLECT.
		/// </summary>
		public void collect(ObjectivesTemplate template)
		{
			if (getState(template) != ObjectivesTemplate.TRACKING_DONE)
			{
				return;
			}
			m_states[template.Id.ToString()] = ObjectivesTemplate.TRACKING_COLLECT;
			template.giveRewards();
			rpc.Objectives.complete(template.Id.ToString(), m_player.resources());
			updated();
		}

		private static void updated()
		{
			if (UI.UIDispatcher.Instance != null && UI.UIDispatcher.Instance.OnObjectivesUpdated != null)
			{
				UI.UIDispatcher.Instance.OnObjectivesUpdated();
			}
		}
	}
}
