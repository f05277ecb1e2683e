using System.Collections.Generic;

using net;

namespace rpc
{
	/// <summary>
	/// The player's purchases on the "player" service: attacks, resources, command ranks, a
	/// new base map and the support powers' skips and cancels. The resources that the client holds after spending are compared with the
	/// server's in the reply.
	/// </summary>
	public class Player
	{
		public const int ERROR_FAILURE = 200;

		/// <summary>
		/// The attack bought on the scouting screen at the player's command rank.
		/// </summary>
		public static ResponsePromise buy_attack(int commandRank, bool bribe, int[] clientResources)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("cr", commandRank);
			args.Add("bribe", bribe);

			return call("buy_attack", args, clientResources);
		}

		/// <summary>
		/// Resources bought with premium currency; context names the screen that sold them and
		/// abGroup the test group of the conversion rate.
		/// </summary>
		public static ResponsePromise buy_resources(int[] resources, int[] clientResources, string context, string abGroup)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("r", resources);
			args.Add("context", context);
			if (abGroup != null)
			{
				args.Add("ab", abGroup);
			}

			return call("buy_resources", args, clientResources);
		}

		public static ResponsePromise upgrade_rank(int commandRank, int[] clientResources)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("cr", commandRank);

			return call("upgrade_rank", args, clientResources);
		}

		/// <summary>
		/// Moves the player's base to the map of the given index.
		/// </summary>
		public static ResponsePromise switch_map(int mapIndex, int[] clientResources)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("mi", mapIndex);

			return call("switch_map", args, clientResources);
		}

		/// <summary>
		/// An in-game item promotion bought; data tells the server what goes with it (where a
		/// placed item stands).
		/// </summary>
		public static ResponsePromise buy_promo(string promoId, int[] clientResources, Dictionary<string, object> data)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("id", promoId);
			args.Add("d", data);

			return call("buy_promo", args, clientResources);
		}

		/// <summary>
		/// The support power building is finished at the client's time for the cost it paid.
		/// </summary>
		public static ResponsePromise skip_power(int powerId, int[] cost, long time, int[] clientResources)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("id", powerId);
			args.Add("c", cost);
			args.Add("t", time);

			return call("skip_power", args, clientResources);
		}

		/// <summary>
		/// The support power building or waiting leaves the queue for its refund, at the client's time.
		/// </summary>
		public static ResponsePromise cancel_power(int powerId, long time, int[] clientResources)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("id", powerId);
			args.Add("t", time);

			return call("cancel_power", args, clientResources);
		}

		#region Helpers

		/// <summary>
		/// False fails with ERROR_FAILURE; otherwise the resources are compared, when given, and
		/// onSuccess runs.
		/// </summary>
		static ResponsePromise call(string action, Dictionary<string, object> args, int[] clientResources)
		{
			ResponsePromise promise = CYTATEC.instance.call("player", action, args);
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

				promise.onSuccess(response);
			};

			return promise;
		}

		#endregion
	}
}
