using UnityEngine;
using utils;
using world;

namespace combat
{
	/// <summary>
	/// The button of one mech's special ability in the combat HUD. It shows the ability's portrait,
	/// the charge on its radial timer, whether it is toggled, and its state: Status holds EStatus
	/// flags (enabled, stunned, dead), so several can be set at once. A click on the icon goes to
	/// OnClick with the button.
	/// </summary>
	public class AbilityButton : MonoBehaviour
	{
		[System.Flags]
		public enum EStatus
		{
			Enabled = 1,
			Stunned = 2,
			Dead = 4,
		}

		// Seconds the radial timer takes to run down when the ability is used with a tween.
		private const float RADIAL_TWEEN_TIME = 0.25f;

		public delegate void onClick(AbilityButton button);

		public onClick OnClick;
		public Mech Mech;
		public int Status;

		private UISprite m_timer;
		private UISprite m_icon;
		private GameObject m_checked;
		private UIPlayTween m_ready;
		private float m_percent = 0f;
		private bool m_inUse = false;
		private float m_tweenTime = 0f;

		private void Awake()
		{
			m_timer = UnityUtils.getTransform(gameObject, "RadialTimer").GetComponent<UISprite>();
			Transform icon = UnityUtils.getTransform(gameObject, "Sprite Icon");
			m_icon = icon.GetComponent<UISprite>();
			m_checked = UnityUtils.getTransform(gameObject, "Sprite Checked").gameObject;
			m_ready = UnityUtils.getTransform(gameObject, "ChargeUp").GetComponent<UIPlayTween>();
			m_checked.SetActive(false);
			NGUIUtils.setClick(icon.gameObject, onClicked, true);
		}

		private void Start()
		{
			if (Mech != null)
			{
				m_icon.spriteName = Mech.getAbilityPortrait();
			}
			updateSprite();
		}

		private void Update()
		{
			// The radial timer runs from full to empty while the ability is used with a tween.
			if (m_inUse && m_tweenTime > 0f)
			{
				m_tweenTime = Mathf.Max(0f, m_tweenTime - Time.deltaTime);
				m_timer.fillAmount = m_tweenTime / RADIAL_TWEEN_TIME;
			}
		}

		private void onClicked()
		{
			if (OnClick != null)
			{
				OnClick(this);
			}
		}

		/// <summary>
		/// The ability's charge, from 0 to 1: the radial timer covers what is still to charge.
		/// </summary>
		public void setFillAmount(float percent)
		{
			m_percent = Mathf.Clamp01(percent);
			if (!m_inUse)
			{
				m_timer.fillAmount = 1f - m_percent;
			}
		}

		/// <summary>
		/// The ability is being used: its charge is spent, at once or with the radial timer
		/// running down.
		/// </summary>
		public void startedUseOfAbility(bool radialTween)
		{
			m_inUse = true;
			if (radialTween)
			{
				m_tweenTime = RADIAL_TWEEN_TIME;
				m_timer.fillAmount = 1f;
			}
			else
			{
				m_tweenTime = 0f;
				m_timer.fillAmount = 1f;
			}
		}

		/// <summary>
		/// The use was called off: the timer shows the charge the ability still has.
		/// </summary>
		public void canceledUseOfAbility()
		{
			m_inUse = false;
			m_tweenTime = 0f;
			m_timer.fillAmount = 1f - m_percent;
		}

		public void playChargeUp()
		{
			m_inUse = false;
			if (m_ready != null)
			{
				m_ready.Play(true);
			}
		}

		public void setToggle(bool toggled)
		{
			m_checked.SetActive(toggled);
		}

		/// <summary>
		/// Shows the state of Status: the button takes clicks only while enabled and neither
		/// stunned nor dead, and the dead and stunned marks show over the icon.
		/// </summary>
		public void updateSprite()
		{
			bool dead = (Status & (int)EStatus.Dead) != 0;
			bool stunned = (Status & (int)EStatus.Stunned) != 0;
			bool enabled = (Status & (int)EStatus.Enabled) != 0 && !dead && !stunned;

			UIButton button = m_icon.GetComponent<UIButton>();
			if (button != null)
			{
				button.isEnabled = enabled;
			}
			UnityUtils.getTransform(gameObject, "Sprite Dead").gameObject.SetActive(dead);
			UnityUtils.getTransform(gameObject, "Sprite Stunned").gameObject.SetActive(stunned && !dead);
			if (dead)
			{
				m_checked.SetActive(false);
			}
		}
	}
}
