using UnityEngine;
using utils;

namespace units
{
	/// <summary>
	/// The decal on the ground where an artillery shell comes down. When the shell hits
	/// (StartFade) it fades out over FADE_TIME seconds and then destroys itself.
	/// </summary>
	public class ArtilleryTargetDecal : MonoBehaviour
	{
		private const float FADE_TIME = 0.5f;

		private float m_fade = -1f;

		public void StartFade()
		{
			m_fade = FADE_TIME;
		}

		void Update()
		{
			if (m_fade < 0f)
			{
				return;
			}
			m_fade -= Time.deltaTime;
			if (m_fade <= 0f)
			{
				Destroy(gameObject);
				return;
			}
			UnityUtils.setColor(gameObject, new Color(1f, 1f, 1f, m_fade / FADE_TIME));
		}
	}
}
