using UnityEngine;
using utils;
using UI;

namespace units
{
	/// <summary>
	/// The progress bar shown over a structure while a timed state runs (building, upgrading, a
	/// support power recharging). The bar is a UI object that follows its owner on every view
	/// change; Value fills its foreground from 0 to 1.
	/// </summary>
	public class ProgressBar
	{
		private const string ASSET = "UI/Game/ProgressBar";
		/// <summary>
		/// The bar sits this far above the owner's position, in world units.
		/// </summary>
		private static readonly Vector3 OFFSET = new Vector3(0f, 4f, 0f);

		private GameObject m_bar;
		private GameObject m_owner;
		private UISprite m_foreground;
		private float m_value;

		public ProgressBar()
		{
		}

		public void init(GameObject owner)
		{
			m_owner = owner;
			m_bar = UnityUtils.createUIObject(ASSET);
			Transform foreground = UnityUtils.getTransform(m_bar, "Foreground");
			if (foreground != null)
			{
				m_foreground = foreground.GetComponent<UISprite>();
			}
			Value = 0f;
			UIDispatcher.Instance.OnViewChanged += onViewChanged;
			onViewChanged();
		}

		public GameObject Bar
		{
			get { return m_bar; }
		}

		/// <summary>
		/// The fraction done, clamped to 0..1.
		/// </summary>
		public float Value
		{
			get { return m_value; }
			set
			{
				m_value = Mathf.Clamp01(value);
				if (m_foreground != null)
				{
					m_foreground.fillAmount = m_value;
				}
			}
		}

		private void onViewChanged()
		{
			if (m_bar != null && m_owner != null)
			{
				m_bar.transform.localPosition = NGUIUtils.convertToScreen(m_owner.transform.position + OFFSET);
			}
		}

		public void dispose()
		{
			UIDispatcher.Instance.OnViewChanged -= onViewChanged;
			if (m_bar != null)
			{
				GameObject.Destroy(m_bar);
				m_bar = null;
			}
			m_foreground = null;
			m_owner = null;
		}
	}
}
