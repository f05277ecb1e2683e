using System;
using UnityEngine;

namespace Engine
{
	// The game's error log: Crash for a failure that stops what was asked, Bomb for a state that should never
	// happen, Exception for one that was caught.
	public static class Logger
	{
		public static void Crash(string message)
		{
			Debug.LogError("Crash: " + message);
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
