using System.Collections.Generic;

using net;

namespace rpc
{
	/// <summary>
	/// The end of a fight on the "combat" service: its result, as the client worked it out, is
	/// stored with the attacker and told to the defender.
	/// </summary>
	public class Combat
	{
		public const int ERROR_FAILURE = 200;

		/// <summary>
		/// result: the fight's outcome (win, loot, XP, rating, merits, the target's losses). The
		/// answer holds what the server kept (xp, rating, merits) and the attacker's resources and
		/// points, which are compared with the client's.
		/// </summary>
		public static ResponsePromise complete(Dictionary<string, object> result, int[] clientResources, int clientPoints)
		{
			ResponsePromise promise = CYTATEC.instance.call("combat", "complete", result);
			promise.onResponse = (object response) =>
			{
				if ((response is bool) && (!((bool)response)))
				{
					promise.onFailure(ERROR_FAILURE);
					return;
				}

				utils.SyncUtils.compareResources(promise, response, clientResources);
				utils.SyncUtils.comparePoints(promise, response, clientPoints);
				promise.onSuccess(response);
			};

			return promise;
		}
	}
}
