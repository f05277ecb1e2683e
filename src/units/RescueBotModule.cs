using UnityEngine;
using utils;

namespace units
{
	/// <summary>
	/// The rescue bot that comes for a destroyed mech: it drops onto the mech, picks it up after
	/// LIFT_TIME and flies off with it; at the end the mech is removed when DestroyTarget is set,
	/// and the bot's container (Bot) is removed.
	/// </summary>
	public class RescueBotModule : MonoBehaviour
	{
		private const string RESCUE_ANIMATION = "Rescue";
		/// <summary>
		/// Seconds from arrival until the mech is attached to the bot.
		/// </summary>
		private const float LIFT_TIME = 1.5f;
		/// <summary>
		/// Seconds from arrival until the bot is gone.
		/// </summary>
		private const float RESCUE_TIME = 3.0f;

		public GameObject Target;
		public GameObject Bot;
		public bool DestroyTarget;

		private float m_time;
		private bool m_lifted;

		void Start()
		{
			useGUILayout = false;
			if (Target != null && Bot != null)
			{
				Bot.transform.position = Target.transform.position;
			}
			UnityUtils.playAnimation(gameObject, RESCUE_ANIMATION, false);
		}

		void Update()
		{
			m_time += Time.deltaTime;
			if (!m_lifted && m_time >= LIFT_TIME)
			{
				m_lifted = true;
				if (Target != null)
				{
					Target.transform.parent = transform;
				}
			}
			if (m_time >= RESCUE_TIME)
			{
				if (DestroyTarget && Target != null)
				{
					GameObject.Destroy(Target);
				}
				else if (Target != null)
				{
					Target.transform.parent = null;
				}
				Target = null;
				GameObject.Destroy(Bot != null ? Bot : gameObject);
				enabled = false;
			}
		}
	}
}
