using System.Collections.Generic;
using UnityEngine;
using UI;
using utils;

namespace tutorial
{
	/// <summary>
	/// The tutorial's text popup: Wharton's text box at one of the screen's anchors ("Top Left",
	/// "Bottom", ...; the centre when none is given), moved by an offset. With Background the
	/// screen behind it is covered, which also blocks touches: blurred (the main camera, the
	/// additional cameras named by the step, or only those with AdditionalCamerasOnly), or
	/// see-through when Transparent. Large uses the large text box; NoTap hides the "tap to
	/// continue" prompt until activateHighlight shows it. After SwipeTimeout seconds the swipe hint
	/// of the ability tutorial shows. close removes the popup and calls its closed handler.
	/// </summary>
	public class TutorialScreenController : MonoBehaviour
	{
		public delegate void OnEvent();

		private const string DEFAULT_ANCHOR = "Center";

		public string[] AdditionalCameras = null;
		public bool AdditionalCamerasOnly = false;
		public float SwipeTimeout = 0f;

		private bool m_background = false;
		private bool m_transparent = false;
		private bool m_large = false;
		private bool m_noTap = false;
		private bool m_hideCharacter = false;
		private string m_text;
		private string m_anchor;
		private Vector3 m_offset;
		private OnEvent m_onClosed;
		private GameObject m_blurredBackground;
		private bool m_closed = false;
		private bool m_dirty = true;

		public static TutorialScreenController Create(bool background, bool hideCharacter, string text, string anchor, Vector3 offset, OnEvent onClosed)
		{
			GameObject obj = NGUIUtils.Create("UI/Game/Tutorial", NGUIUtils.ANCHOR_WINDOWS);
			obj.layer = NGUIUtils.LAYER_FOREGROUND;
			TutorialScreenController controller = obj.AddComponent<TutorialScreenController>();
			controller.init(background, hideCharacter, text, anchor, offset, onClosed);
			return controller;
		}

		public bool Closed
		{
			get { return m_closed; }
		}

		public bool Background
		{
			get { return m_background; }
			set { m_background = value; m_dirty = true; }
		}

		public bool Transparent
		{
			get { return m_transparent; }
			set { m_transparent = value; m_dirty = true; }
		}

		public bool Large
		{
			get { return m_large; }
			set { m_large = value; m_dirty = true; }
		}

		public bool NoTap
		{
			get { return m_noTap; }
			set { m_noTap = value; m_dirty = true; }
		}

		/// <summary>
		/// Sets the popup up again for the next text, keeping it on screen.
		/// </summary>
		public void init(bool background, bool hideCharacter, string text, string anchor, Vector3 offset, OnEvent onClosed)
		{
			m_background = background;
			m_hideCharacter = hideCharacter;
			m_text = text;
			m_anchor = string.IsNullOrEmpty(anchor) ? DEFAULT_ANCHOR : anchor;
			m_offset = offset;
			m_onClosed = onClosed;
			SwipeTimeout = 0f;
			m_dirty = true;
			apply();
		}

		/// <summary>
		/// Shows the "tap to continue" prompt, once the player may move on.
		/// </summary>
		public void activateHighlight()
		{
			setActive("Tap", true);
		}

		/// <summary>
		/// The ability tutorial starts over: the text becomes the localized text of the key and
		/// the swipe hint is hidden again.
		/// </summary>
		public void abilityRestart(string locale)
		{
			m_text = Localizer.lookup(locale, null);
			SwipeTimeout = 0f;
			setActive("Swipe", false);
			m_dirty = true;
			apply();
		}

		public void close()
		{
			if (m_closed)
			{
				return;
			}
			m_closed = true;
			disposeBackground();
			Destroy(gameObject);
			if (m_onClosed != null)
			{
				m_onClosed();
			}
		}

		private void Update()
		{
			if (SwipeTimeout > 0f)
			{
				SwipeTimeout -= Time.deltaTime;
				if (SwipeTimeout <= 0f)
				{
					setActive("Swipe", true);
				}
			}
		}

		private void LateUpdate()
		{
			apply();
		}

		private void OnDestroy()
		{
			disposeBackground();
		}

		/// <summary>
		/// Shows the settings made since the last call; they come in one by one after Create, so
		/// they are shown together.
		/// </summary>
		private void apply()
		{
			if (!m_dirty || m_closed)
			{
				return;
			}
			m_dirty = false;

			GameObject box = boxObject();
			Transform anchor = UnityUtils.getTransform(gameObject, m_anchor);
			if (anchor != null && box.transform.parent != anchor)
			{
				box.transform.parent = anchor;
			}
			box.transform.localPosition = m_offset;
			setActive(box, "Character", !m_hideCharacter);
			box.transform.Find("Label").GetComponent<UILabel>().text = m_text;
			setActive("Tap", !m_noTap);
			setActive("Background", m_background);
			updateBackground();
		}

		// The large and the small text box: only the one in use shows.
		private GameObject boxObject()
		{
			Transform large = transform.Find("Text Box Large");
			Transform small = transform.Find("Text Box");
			large.gameObject.SetActive(m_large);
			small.gameObject.SetActive(!m_large);
			return m_large ? large.gameObject : small.gameObject;
		}

		private void updateBackground()
		{
			bool blur = m_background && !m_transparent;
			if (!blur)
			{
				disposeBackground();
				return;
			}
			if (m_blurredBackground != null)
			{
				return;
			}
			m_blurredBackground = BlurredBackBufferDeferred.Create(null, AdditionalCamerasOnly ? null : Camera.main);
			BlurredBackBufferDeferred blurrer = m_blurredBackground.GetComponent<BlurredBackBufferDeferred>();
			blurrer.AddCamera(additionalCameras());
			blurrer.ExcludeFromBlur(gameObject);
			blurrer.Parent = transform;
			blurrer.Depth = 0;
		}

		private List<Camera> additionalCameras()
		{
			List<Camera> cameras = new List<Camera>();
			if (AdditionalCameras == null)
			{
				return cameras;
			}
			foreach (string name in AdditionalCameras)
			{
				GameObject obj = GameObject.Find(name);
				if (obj != null && obj.GetComponent<Camera>() != null)
				{
					cameras.Add(obj.GetComponent<Camera>());
				}
			}
			return cameras;
		}

		private void disposeBackground()
		{
			if (m_blurredBackground != null)
			{
				BlurredBackBufferDeferred.Dispose(m_blurredBackground);
				m_blurredBackground = null;
			}
		}

		private void setActive(string name, bool active)
		{
			setActive(gameObject, name, active);
		}

		private static void setActive(GameObject parent, string name, bool active)
		{
			Transform t = UnityUtils.getTransform(parent, name);
			if (t != null)
			{
				t.gameObject.SetActive(active);
			}
		}
	}
}
