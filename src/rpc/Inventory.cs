using System.Collections.Generic;

using net;

namespace rpc
{
	/// <summary>
	/// The player's items on the "inventory" service: buying an item (a store item, or an in-app
	/// purchase with its receipt) and salvaging one for resources. The resources and tier points
	/// that the client holds afterwards are compared with the server's in the reply.
	/// </summary>
	public class Inventory
	{
		public const int ERROR_FAILURE = 200;

		/// <summary>
		/// receipt is the store's receipt of an in-app purchase (null for an item bought with
		/// resources); serverData and location are sent when given.
		/// </summary>
		public static ResponsePromise buy(string id, string receipt, int[] clientResources, int clientPoints, object serverData, string location)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("id", id);
			if (receipt != null)
			{
				args.Add("receipt", receipt);
			}
			if (serverData != null)
			{
				args.Add("d", serverData);
			}
			if (location != null)
			{
				args.Add("l", location);
			}

			return call("buy", args, clientResources, clientPoints);
		}

		/// <summary>
		/// Salvages one item for the given amounts of resources.
		/// </summary>
		public static ResponsePromise salvage(string id, int[] amount, int[] clientResources, int clientPoints)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("id", id);
			args.Add("r", amount);

			return call("salvage", args, clientResources, clientPoints);
		}

		#region Helpers

		static ResponsePromise call(string action, Dictionary<string, object> args, int[] clientResources, int clientPoints)
		{
			ResponsePromise promise = CYTATEC.instance.call("inventory", action, args);
			promise.onResponse = (object response) =>
			{
				if ((response is bool) && (!((bool)response)))
				{
					promise.onFailure(ERROR_FAILURE);
					return;
				}

				if (clientResources != null)
				{
					utils.SyncUtils.compareResources(promise, response, clientResources);
				}

				if (clientPoints >= 0)
				{
					utils.SyncUtils.comparePoints(promise, response, clientPoints);
				}

				promise.onSuccess(response);
			};

			return promise;
		}

		#endregion
	}
}
