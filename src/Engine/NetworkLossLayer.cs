using UnityEngine;

using utils;

namespace Engine
{
	/// <summary>
	/// The notice shown over the screen while the connection to the server is lost. CYTATEC sets
	/// the state as its calls fail and succeed again; the world's update counts the time without a
	/// connection and, after a short grace, pushes this layer, which puts the notice up until the
	/// connection is back.
	/// </summary>
	public class NetworkLossLayer : Layer
	{
		public enum State
		{
			Connected,
			NotConnected
		}

		/// <summary>
		/// Seconds without a connection before the notice shows, so a single retry shows nothing.
		/// </summary>
		public const float SHOW_DELAY = 2.0f;

		private const string PREFAB = "UI/Game/NetworkLoss";

		private static State s_state = State.Connected;
		private static float s_timeLost;
		private static NetworkLossLayer s_layer;

		private GameObject m_notice;

		public static void SetState(State state)
		{
			s_state = state;
			if (state == State.Connected)
			{
				s_timeLost = 0f;
				hide();
			}
		}

		public static void Update(float time)
		{
			if (s_state != State.NotConnected)
			{
				return;
			}

			s_timeLost += time;
			if (s_layer == null && s_timeLost >= SHOW_DELAY && LayerManager.Current != null)
			{
				s_layer = new NetworkLossLayer();
				LayerManager.Current.addLayer(s_layer);
			}
		}

		private static void hide()
		{
			if (s_layer != null)
			{
				if (LayerManager.Current != null)
				{
					LayerManager.Current.removeLayer(s_layer);
				}
				else
				{
					s_layer.deinit();
				}
				s_layer = null;
			}
		}

		public override void init()
		{
			m_notice = NGUIUtils.Create(PREFAB, 1);
			NGUIUtils.setLabel(m_notice, "Label", Localizer.lookup("notices", "networkLoss"));
		}

		public override void deinit()
		{
			if (m_notice != null)
			{
				GameObject.Destroy(m_notice);
				m_notice = null;
			}
			if (s_layer == this)
			{
				s_layer = null;
			}
			base.deinit();
		}
	}
}
