using System;
using System.Collections.Generic;
using UnityEngine;

namespace Platform
{
	/// <summary>
	/// Local notifications (timers that alert the player while the game is closed) and the push
	/// token. Scheduled notifications are kept by key, so scheduling under a key that is pending
	/// replaces it, and each is handed to the device's notification plug-in. On a device without
	/// the plug-in the plug-in answers nothing: the token stays null and the notifications stay in
	/// the list only.
	/// </summary>
	public static class NotificationsManager
	{
		// The kinds of notification that the game schedules under fixed keys; reminders use the
		// keys of their config entries.
		public enum NotificationType
		{
			PowerCellsDelivered = 10,
			PowerCellsCharged = 11,
			MechUpgraded = 12,
		}

		public class LocalNotification
		{
			public string Text;
			public DateTime FireTime;
			public Dictionary<string, string> Key;
			public bool Sound;
		}

		private const string PLUGIN_CLASS = "com.daltezo.notifications.LocalNotifications";

		private static string s_token = null;
		private static Dictionary<string, LocalNotification> s_pending = new Dictionary<string, LocalNotification>();

		/// <summary>
		/// The device's push token, or null when push notifications are not registered.
		/// </summary>
		public static string Token
		{
			get { return s_token; }
		}

		/// <summary>
		/// Asks the plug-in for the push token, clears the notifications already delivered, and
		/// calls onComplete.
		/// </summary>
		public static void Init(Action onComplete)
		{
			s_token = callPlugin<string>("registerForPush");
			callPlugin("cancelDelivered");
			removeDelivered();
			if (onComplete != null)
			{
				onComplete();
			}
		}

		/// <summary>
		/// The key of a notification: its type, the id of what it is about (a mech id, or empty)
		/// and an index among several of the same kind.
		/// </summary>
		public static Dictionary<string, string> getKey(int type, string id, int index)
		{
			return new Dictionary<string, string>()
			{
				{ "type", type.ToString() },
				{ "id", id ?? string.Empty },
				{ "index", index.ToString() }
			};
		}

		public static void ScheduleLocalNotification(string text, int seconds, Dictionary<string, string> key, bool sound)
		{
			string id = keyString(key);
			LocalNotification notification = new LocalNotification();
			notification.Text = text;
			notification.FireTime = DateTime.UtcNow.AddSeconds(seconds);
			notification.Key = key;
			notification.Sound = sound;
			s_pending[id] = notification;
			callPlugin("schedule", id, text, seconds, sound);
		}

		public static void RemoveLocalNotification(Dictionary<string, string> key)
		{
			// The device keeps what an earlier run scheduled, which this run's list does not hold.
			string id = keyString(key);
			s_pending.Remove(id);
			callPlugin("cancel", id);
		}

		private static void removeDelivered()
		{
			DateTime now = DateTime.UtcNow;
			List<string> due = new List<string>();
			foreach (KeyValuePair<string, LocalNotification> pair in s_pending)
			{
				if (pair.Value.FireTime <= now)
				{
					due.Add(pair.Key);
				}
			}
			foreach (string id in due)
			{
				s_pending.Remove(id);
			}
		}

		private static string keyString(Dictionary<string, string> key)
		{
			string type, id, index;
			key.TryGetValue("type", out type);
			key.TryGetValue("id", out id);
			key.TryGetValue("index", out index);
			return type + ":" + id + ":" + index;
		}

		private static void callPlugin(string method, params object[] args)
		{
			if (Application.platform != RuntimePlatform.Android)
			{
				return;
			}
			using (AndroidJavaClass plugin = new AndroidJavaClass(PLUGIN_CLASS))
			{
				plugin.CallStatic(method, args);
			}
		}

		private static T callPlugin<T>(string method)
		{
			if (Application.platform != RuntimePlatform.Android)
			{
				return default(T);
			}
			using (AndroidJavaClass plugin = new AndroidJavaClass(PLUGIN_CLASS))
			{
				return plugin.CallStatic<T>(method);
			}
		}
	}
}
