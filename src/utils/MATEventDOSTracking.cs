/*
 * Declares two static tracking hooks whose bodies are empty, so calls do nothing.
 */
using UnityEngine;
using utils;


namespace utils
{
	public class MATEventDOSTracking
	{
		public static void TrackTutorialFinished () {
		}
		public static void TrackLateEngagement (int commandRank) {
		}

	}
}
