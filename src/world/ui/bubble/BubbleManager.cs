using System.Collections.Generic;
using UnityEngine;
using settings;
using UI;
using utils;

namespace world.ui.bubble
{
	/// <summary>
	/// The hint bubbles of the config ("bubbles"), one at a time. A bubble comes up once its
	/// conditions hold: not seen yet, the command rank and initial targets of shouldActivate, its
	/// tutorial step done, and its trigger: on the base, a unit among its Target templates (or
	/// none needed); in combat, the start of combat (CombatStarted) or a target user among its
	/// TargetUsers; on either, the player spending influence (InfluenceSpent). It shows after its
	/// Delay, over its target or at its DisplayPosition, and goes once tapped, which marks it seen.
	/// While none is up the conditions are looked at every second, and at once after the events
	/// that can meet them.
	/// The manager lasts across scenes: Init and Dispose bracket the home base.
	/// </summary>
	public class BubbleManager
	{
		private static BubbleManager s_instance = new BubbleManager();

		private BubbleTemplate m_current = null;
		private GameObject m_target = null;
		private GameObject m_bubble = null;
		private float m_delay = 0f;
		private bool m_combatStarted = false;
		private bool m_influenceSpent = false;
		private bool m_rescan = true;
		private float m_rescanTimeout = 0f;

		// Seconds between two looks for a bubble while none is up.
		private const float RESCAN_TIME = 1f;

		public static BubbleManager Instance
		{
			get { return s_instance; }
		}

		public static void Init()
		{
			s_instance.reset();
		}

		public static void Dispose()
		{
			s_instance.reset();
		}

		/// <summary>
		/// The home base's update.
		/// </summary>
		public void update(float time)
		{
			update(time, -1);
		}

		/// <summary>
		/// The update in combat, against the user whose base is attacked.
		/// </summary>
		public void update(float time, int targetUserId)
		{
			if (m_current == null)
			{
				m_rescanTimeout -= time;
				if (m_rescanTimeout <= 0f)
				{
					m_rescan = true;
				}
				if (!m_rescan || BubbleTemplate.Templates == null)
				{
					return;
				}
				m_rescan = false;
				m_rescanTimeout = RESCAN_TIME;
				findBubble(targetUserId);
				return;
			}

			if (m_bubble == null)
			{
				m_delay -= time;
				if (m_delay <= 0f)
				{
					show();
				}
			}
			else
			{
				place();
			}
		}

		public void combatStarted()
		{
			m_combatStarted = true;
			m_rescan = true;
		}

		public void resourceUpdated()
		{
			m_influenceSpent = true;
			m_rescan = true;
		}

		/// <summary>
		/// Looks again for a bubble to show, after the tutorial moved on.
		/// </summary>
		public void updateTutorials()
		{
			m_rescan = true;
		}

		private void reset()
		{
			hide();
			m_current = null;
			m_target = null;
			m_combatStarted = false;
			m_influenceSpent = false;
			m_rescan = true;
		}

		private void findBubble(int targetUserId)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			bool inCombat = targetUserId >= 0;
			foreach (BubbleTemplate template in BubbleTemplate.Templates)
			{
				if (player.BubbleData.hasSeen(template.Id) || !template.shouldActivate())
				{
					continue;
				}
				if (template.TutorialId != 0 && !player.TutorialData.isDone(template.TutorialId))
				{
					continue;
				}
				if (template.InfluenceSpent && !m_influenceSpent)
				{
					continue;
				}

				GameObject target = null;
				if (inCombat)
				{
					bool triggered = (template.CombatStarted && m_combatStarted) || template.targetMatch(targetUserId);
					if (!triggered)
					{
						continue;
					}
				}
				else
				{
					if (template.CombatStarted || template.TargetUsers != null)
					{
						continue;
					}
					if (template.Target != null)
					{
						target = template.getTarget(true);
						if (target == null)
						{
							continue;
						}
					}
				}

				m_current = template;
				m_target = target;
				m_delay = template.Delay;
				return;
			}
		}

		private void show()
		{
			m_bubble = NGUIUtils.Create("UI/Game/Bubble", NGUIUtils.ANCHOR_DYNAMIC);
			m_bubble.name = "Bubble " + m_current.Id;
			NGUIUtils.setLabel(m_bubble, "Label", m_current.Text);
			NGUIUtils.setClick(m_bubble, onClicked, true);
			place();
		}

		/// <summary>
		/// Over the target, or at the display position, moved by the screen offset.
		/// </summary>
		private void place()
		{
			Vector3 pos = m_current.DisplayPosition;
			if (m_target != null && Camera.main != null)
			{
				pos = NGUIUtils.convertToScreen(m_target.transform.position + m_current.Position);
			}
			pos.x += m_current.ScreenOffset.x;
			pos.y += m_current.ScreenOffset.y;
			pos.z = 0f;
			m_bubble.transform.localPosition = pos;
		}

		private void onClicked()
		{
			if (m_current == null)
			{
				return;
			}
			BubbleTemplate template = m_current;
			Player.getPlayer(UserSerialization.ELocation.Home).BubbleData.setSeen(template.Id);
			hide();
			m_current = null;
			m_target = null;
			m_rescan = true;
			if (UIDispatcher.Instance.OnBubbleClicked != null)
			{
				UIDispatcher.Instance.OnBubbleClicked(template);
			}
		}

		private void hide()
		{
			if (m_bubble != null)
			{
				Object.Destroy(m_bubble);
				m_bubble = null;
			}
		}
	}
}
