using UnityEngine;

namespace units
{
	/// <summary>
	/// The health bar shown over a unit, made from the prefab at Asset.
	/// </summary>
	public class HealthBar
	{
		private GameObject m_bar;
		private UIProgressBar m_progress;
		private float m_height;
		private float m_value = 1f;

		protected virtual string Asset
		{
			get
			{
				return "UI/Combat/HealthBar";
			}
		}

		/// <summary>
		/// Makes the bar for the unit: it stands above the unit, as high as the unit's bounds.
		/// </summary>
		public void init(GameObject owner)
		{
			m_bar = (GameObject)Object.Instantiate(Resources.Load(Asset));
			m_progress = m_bar.GetComponentInChildren<UIProgressBar>();
			m_height = owner.collider != null ? owner.collider.bounds.size.y : 0f;
			Value = m_value;
			Position = owner.transform.position;
		}

		/// <summary>
		/// The health left, from 0 to 1.
		/// </summary>
		public float Value
		{
			get { return m_value; }
			set
			{
				m_value = Mathf.Clamp01(value);
				if (m_progress != null)
				{
					m_progress.value = m_value;
				}
			}
		}

		/// <summary>
		/// The unit's position; the bar follows it.
		/// </summary>
		public Vector3 Position
		{
			set
			{
				if (m_bar != null)
				{
					m_bar.transform.position = value + Vector3.up * m_height;
				}
			}
		}

		public void dispose()
		{
			if (m_bar != null)
			{
				Object.Destroy(m_bar);
				m_bar = null;
				m_progress = null;
			}
		}
	}
}
