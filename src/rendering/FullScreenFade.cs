using System.Collections.Generic;
using UnityEngine;
using Engine;
using Engine.audio;

namespace rendering
{
	/// <summary>
	/// A fade of the whole screen to a colour and back. A fade out ends black (or in its colour)
	/// and then calls back or loads a scene; it stays up, across the load, until a fade in takes
	/// over from it or DestroyAllFades. A fade that goes with a change of context (a new scene)
	/// fades the sound with it (FadeDispatcher). coverUI tells whether the fade covers the
	/// UI as well as the scene.
	/// </summary>
	public class FullScreenFade : MonoBehaviour
	{
		public delegate void OnFadeComplete();

		private const float DEFAULT_TIME = 0.4f;

		private static List<FullScreenFade> s_fades = new List<FullScreenFade>();

		private float m_from;
		private float m_to;
		private float m_time;
		private float m_duration;
		private float m_delay;
		private Color m_color = Color.black;
		private bool m_contextChange;
		private bool m_coverUI;
		private bool m_infinite;
		private bool m_done;
		private OnFadeComplete m_onComplete;
		private string m_scene;
		private float m_alpha;

		public float Alpha
		{
			get { return m_alpha; }
		}

		public Color FadeColor
		{
			get { return new Color(m_color.r, m_color.g, m_color.b, m_alpha); }
		}

		public bool CoversUI
		{
			get { return m_coverUI; }
		}

		// Fade in ------------------------------------------------------------------------------
		public static void FadeIn(float time)
		{
			FadeIn(time, 0f, true, true);
		}

		public static void FadeIn(float time, bool contextChange)
		{
			FadeIn(time, 0f, contextChange, true);
		}

		public static void FadeIn(float time, bool contextChange, bool coverUI)
		{
			FadeIn(time, 0f, contextChange, coverUI);
		}

		/// <summary>
		/// Fades from the fade that is up (fully covered when none is) to clear, after delay seconds.
		/// </summary>
		public static void FadeIn(float time, float delay, bool contextChange, bool coverUI)
		{
			float from = 1f;
			Color color = Color.black;
			if (s_fades.Count > 0)
			{
				FullScreenFade last = s_fades[s_fades.Count - 1];
				from = last.m_alpha;
				color = last.m_color;
			}
			DestroyAllFades();
			create(from, 0f, time, delay, color, contextChange, coverUI, null, null, false);
		}

		// Fade out -----------------------------------------------------------------------------
		public static void FadeOut(OnFadeComplete onComplete)
		{
			FadeOut(onComplete, DEFAULT_TIME, true, true);
		}

		public static void FadeOut(OnFadeComplete onComplete, float time)
		{
			FadeOut(onComplete, time, true, true);
		}

		public static void FadeOut(OnFadeComplete onComplete, float time, bool contextChange)
		{
			FadeOut(onComplete, time, contextChange, true);
		}

		public static void FadeOut(OnFadeComplete onComplete, float time, bool contextChange, bool coverUI)
		{
			create(currentAlpha(), 1f, time, 0f, Color.black, contextChange, coverUI, onComplete, null, false);
		}

		public static void FadeOut(OnFadeComplete onComplete, float time, Color color, bool contextChange)
		{
			create(currentAlpha(), 1f, time, 0f, color, contextChange, true, onComplete, null, false);
		}

		public static void FadeOut(string scene)
		{
			FadeOut(scene, DEFAULT_TIME, true);
		}

		public static void FadeOut(string scene, float time)
		{
			FadeOut(scene, time, true);
		}

		/// <summary>
		/// Fades out, then loads the scene.
		/// </summary>
		public static void FadeOut(string scene, float time, bool contextChange)
		{
			create(currentAlpha(), 1f, time, 0f, Color.black, contextChange, true, null, scene, false);
		}

		/// <summary>
		/// Fades out for good (the game cannot go on), then calls back.
		/// </summary>
		public static void FadeOutInfinite(OnFadeComplete onComplete, float time, Color color)
		{
			create(currentAlpha(), 1f, time, 0f, color, true, true, onComplete, null, true);
		}

		public static void DestroyAllFades()
		{
			foreach (FullScreenFade fade in s_fades)
			{
				if (fade != null)
				{
					Destroy(fade.gameObject);
				}
			}
			s_fades.Clear();
		}

		// The fade -----------------------------------------------------------------------------
		private static float currentAlpha()
		{
			float alpha = 0f;
			foreach (FullScreenFade fade in s_fades)
			{
				alpha = Mathf.Max(alpha, fade.m_alpha);
			}
			return alpha;
		}

		private static FullScreenFade create(float from, float to, float time, float delay, Color color, bool contextChange, bool coverUI, OnFadeComplete onComplete, string scene, bool infinite)
		{
			GameObject obj = new GameObject("FullScreenFade");
			DontDestroyOnLoad(obj);
			FullScreenFade fade = obj.AddComponent<FullScreenFade>();
			fade.m_from = from;
			fade.m_to = to;
			fade.m_alpha = from;
			fade.m_duration = time;
			fade.m_delay = delay;
			fade.m_color = color;
			fade.m_contextChange = contextChange;
			fade.m_coverUI = coverUI;
			fade.m_onComplete = onComplete;
			fade.m_scene = scene;
			fade.m_infinite = infinite;
			s_fades.Add(fade);
			return fade;
		}

		void Update()
		{
			if (m_done)
			{
				return;
			}
			if (m_delay > 0f)
			{
				m_delay -= Time.deltaTime;
				return;
			}
			m_time += Time.deltaTime;
			float t = m_duration > 0f ? Mathf.Clamp01(m_time / m_duration) : 1f;
			m_alpha = Mathf.Lerp(m_from, m_to, t);
			if (m_contextChange && FadeDispatcher.Instance != null)
			{
				FadeDispatcher.Instance.fade(m_alpha, true);
			}
			if (t < 1f)
			{
				return;
			}
			m_done = true;
			if (m_onComplete != null)
			{
				m_onComplete();
			}
			if (m_scene != null)
			{
				Application.LoadLevel(m_scene);
			}
			if (m_to == 0f && !m_infinite)
			{
				s_fades.Remove(this);
				Destroy(gameObject);
			}
		}

		void OnDestroy()
		{
			s_fades.Remove(this);
		}
	}
}
