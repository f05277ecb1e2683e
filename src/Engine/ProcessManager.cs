using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Engine
{
	/// <summary>
	/// The scheduler: one behaviour kept across scenes that runs delayed callbacks from the frame loop
	/// and tells of a resume after a pause (with the paused time in milliseconds).
	/// </summary>
	public class ProcessManager : MonoBehaviour
	{
		public delegate void Callback(object data);

		class Entry
		{
			public float time;
			public Callback callback;
			public object data;
		}

		public static ProcessManager instance;
		public static event Callback onResume;

		/// <summary>
		/// What the device's back key does now; each screen sets its own and puts the one before back.
		/// </summary>
		public static Callback onBack;

		/// <summary>
		/// What the device's menu key does now.
		/// </summary>
		public static Callback onMenu;

		/// <summary>
		/// True while a scene is being set up.
		/// </summary>
		public static bool Loading;

		/// <summary>
		/// True once the application has begun to quit: teardown code skips its work then.
		/// </summary>
		public static bool ApplicationQuitting { get; private set; }

		/// <summary>
		/// True while the application is paused (in the background).
		/// </summary>
		public static bool Paused
		{
			get { return instance != null && instance.m_paused; }
		}

		static Callback m_onReady;
		List<Entry> m_callbacks = new List<Entry>();
		DateTime m_pausedAt;
		bool m_paused;

		/// <summary>
		/// Makes the scheduler's object (kept across scenes); onReady gets it on its first frame.
		/// </summary>
		public static void Init(Callback onReady)
		{
			if (instance != null)
			{
				onReady(instance);
				return;
			}
			m_onReady = onReady;
			GameObject go = new GameObject("ProcessManager");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<ProcessManager>();
		}

		void Start()
		{
			Callback ready = m_onReady;
			m_onReady = null;
			if (ready != null)
			{
				ready(this);
			}
		}

		/// <summary>
		/// Sets the back key's handler and returns the one it replaces.
		/// </summary>
		public static Callback setOnBack(Callback callback)
		{
			Callback previous = onBack;
			onBack = callback;
			return previous;
		}

		/// <summary>
		/// The back key where no screen takes it: the application quits.
		/// </summary>
		public static void DefaultOnBack(object data)
		{
			Application.Quit();
		}

		public static bool IsBackButtonPressed()
		{
			return Input.GetKeyDown(KeyCode.Escape);
		}

		/// <summary>
		/// Calls back with data once the given seconds of game time have passed.
		/// </summary>
		public void addCallback(float seconds, Callback callback, object data = null)
		{
			Entry entry = new Entry();
			entry.time = Time.time + seconds;
			entry.callback = callback;
			entry.data = data;
			m_callbacks.Add(entry);
		}

		void Update()
		{
			if (IsBackButtonPressed() && onBack != null)
			{
				onBack(null);
			}
			if (Input.GetKeyDown(KeyCode.Menu) && onMenu != null)
			{
				onMenu(null);
			}

			// Due callbacks run in the order of their time; those they add wait for a later frame.
			List<Entry> due = m_callbacks.FindAll(e => e.time <= Time.time);
			if (due.Count == 0)
			{
				return;
			}
			m_callbacks.RemoveAll(e => due.Contains(e));
			foreach (Entry entry in due.OrderBy(e => e.time))
			{
				entry.callback(entry.data);
			}
		}

		void OnApplicationPause(bool paused)
		{
			if (paused)
			{
				m_paused = true;
				m_pausedAt = DateTime.UtcNow;
			}
			else if (m_paused)
			{
				m_paused = false;
				if (onResume != null)
				{
					onResume((long)(DateTime.UtcNow - m_pausedAt).TotalMilliseconds);
				}
			}
		}

		void OnApplicationQuit()
		{
			ApplicationQuitting = true;
		}

		void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
		}
	}
}
