using System;
using UnityEngine;

namespace Engine
{
	// The game's error log: Crash for a failure that stops what was asked, Bomb for a state that should never
	// happen, Exception for one that was caught.
	public static class Logger
	{
		static int s_user;

		/// <summary>
		/// Starts the session's log: the crashes after it name the session's user.
		/// </summary>
		public static void Init()
		{
			s_user = net.CYTATEC.instance.getUserId();
		}

		public static void Crash(string message)
		{
			Debug.LogError("Crash: " + message + (s_user > 0 ? " (user " + s_user + ")" : ""));
		}

		public static void Bomb(string message)
		{
			Debug.LogError("Bomb: " + message);
		}

		public static void Exception(Exception e)
		{
			Debug.LogException(e);
		}
	}
}
