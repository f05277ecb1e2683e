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

		public static ResponsePromise set_mech_markers(List<object> markers)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("mm", markers);

			return call("set_mech_markers", args);
		}

		#region Helpers

		/// <summary>
		/// A false reply fails with ERROR_FAILURE. Any other reply goes straight to onSuccess.
		/// </summary>
		static ResponsePromise call(string action, Dictionary<string, object> args)
		{
			ResponsePromise promise = CYTATEC.instance.call("world", action, args);
			promise.onResponse = (object response) =>
			{
				if ((response is bool) && (!((bool)response)))
				{
					promise.onFailure(ERROR_FAILURE);
					return;
				}

				promise.onSuccess(response);
			};

			return promise;
		}

		#endregion
	}
}
