using System.Collections.Generic;

using net;

namespace utils
{
	/// <summary>
	/// Checks a server reply against what the client holds. The services answer an action that
	/// spends or earns with the player's resources as the server keeps them ("r", one amount per
	/// resource type) and, where tier points move, the points ("p"). A difference means the
	/// client went out of step with the server: it is reported through the log with the call
	/// that showed it. A reply without those keys has nothing to compare and counts as in step.
	/// </summary>
	public class SyncUtils
	{
		public const string KEY_RESOURCES = world.Player.PLAYER_RESOURCES;
		public const string KEY_POINTS = world.Player.PLAYER_POINTS;

		/// <summary>
		/// Returns true when the reply's resources match clientResources (or the reply holds none).
		/// Only the types both lists hold are compared.
		/// </summary>
		public static bool compareResources(ResponsePromise promise, object response, int[] clientResources)
		{
			Dictionary<string, object> reply = response as Dictionary<string, object>;
			if (reply == null || clientResources == null || !reply.ContainsKey(KEY_RESOURCES))
			{
				return true;
			}

			List<object> serverResources = reply[KEY_RESOURCES] as List<object>;
			if (serverResources == null)
			{
				return true;
			}

			int count = System.Math.Min(serverResources.Count, clientResources.Length);
			for (int i = 0; i < count; ++i)
			{
				if (int.Parse(serverResources[i].ToString()) != clientResources[i])
				{
					Engine.Logger.Crash("[SyncUtils] " + describe(promise) + " resources out of sync: client [" +
						string.Join(",", clientResources) + "] server [" + string.Join(",", serverResources) + "]");
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns true when the reply's tier points match clientPoints (or the reply holds none).
		/// </summary>
		public static bool comparePoints(ResponsePromise promise, object response, int clientPoints)
		{
			Dictionary<string, object> reply = response as Dictionary<string, object>;
			if (reply == null || !reply.ContainsKey(KEY_POINTS) || reply[KEY_POINTS] == null)
			{
				return true;
			}

			int serverPoints = int.Parse(reply[KEY_POINTS].ToString());
			if (serverPoints != clientPoints)
			{
				Engine.Logger.Crash("[SyncUtils] " + describe(promise) + " points out of sync: client " + clientPoints + " server " + serverPoints);
				return false;
			}

			return true;
		}

		private static string describe(ResponsePromise promise)
		{
			if (promise == null)
			{
				return "reply";
			}
			return promise.controller + "/" + promise.action;
		}
	}
}
