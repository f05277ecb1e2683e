using System.Collections.Generic;

using net;

namespace rpc
{
	/// <summary>
	/// The home base on the "world" service: structure and wall upgrades, the walls' layout and
	/// the markers of the mechs placed on the base.
	/// </summary>
	public class World
	{
		public const int ERROR_FAILURE = 200;

		public static ResponsePromise upgrade(int objectId, bool instant, long time)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("id", objectId);
			args.Add("instant", instant);
			args.Add("time", time);

			return call("upgrade", args);
		}

		/// <summary>
		/// Upgrades every wall of the given template.
		/// </summary>
		public static ResponsePromise upgrade_walls(string templateId, bool instant)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("id", templateId);
			args.Add("instant", instant);

			return call("upgrade_walls", args);
		}

		/// <summary>
		/// Stores the walls as WallManager serializes them, standing and destroyed.
		/// </summary>
		public static ResponsePromise walls(object walls, object destroyedWalls)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("w", walls);
			args.Add("dw", destroyedWalls);

			return call("walls", args);
		}

		/// <summary>
		/// Sells the structure of that game id, for the share Settings.SellPercent of its cost.
		/// </summary>
		public static ResponsePromise sell(int objectId, int[] clientResources)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("id", objectId);

			return call("sell", args, clientResources);
		}

		/// <summary>
		/// The structure's new place: its entry as WorldSerializer saves it (game id, "p", "s").
		/// </summary>
		public static ResponsePromise move(Dictionary<string, object> entry)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("d", entry);

			return call("move", args, null);
		}

		/// <summary>
		/// The resources collected from the structure, with its entry once its production starts
		/// again.
		/// </summary>
		public static ResponsePromise collect(Dictionary<string, object> entry, int[] amount, int[] clientResources)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("d", entry);
			args.Add("r", amount);

			return call("collect", args, clientResources);
		}

		/// <summary>
		/// The structure's build or upgrade finished at once for the cost paid, with its entry once
		/// it stands.
		/// </summary>
		public static ResponsePromise finish(Dictionary<string, object> entry, int[] cost, int[] clientResources)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("d", entry);
			args.Add("c", cost);

			return call("finish", args, clientResources);
		}

		public static ResponsePromise set_mech_markers(List<object> markers)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("mm", markers);

			return call("set_mech_markers", args);
		}

		#region Helpers

		static ResponsePromise call(string action, Dictionary<string, object> args)
		{
			return call(action, args, null);
		}

		/// <summary>
		/// A false reply fails with ERROR_FAILURE. Otherwise the resources are compared with the
		/// server's, when given, and onSuccess runs.
		/// </summary>
		static ResponsePromise call(string action, Dictionary<string, object> args, int[] clientResources)
		{
			ResponsePromise promise = CYTATEC.instance.call("world", action, args);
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
