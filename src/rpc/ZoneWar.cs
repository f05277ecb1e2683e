using System.Collections.Generic;

using net;

namespace rpc
{
	/// <summary>
	/// The zone war on the "zonewar" service: the war's state for an alliance, and a member's place
	/// on the map.
	/// </summary>
	public class ZoneWar
	{
		public const int ERROR_FAILURE = 200;

		/// <summary>
		/// The state of the alliance's war ({"result": true, "state": ...}; a null state when the
		/// alliance is in no war).
		/// </summary>
		public static ResponsePromise fetch(string allianceId)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("a", allianceId);

			return call("fetch", args);
		}

		/// <summary>
		/// Places the member on hex (x, y) with its base's defense score.
		/// </summary>
		public static ResponsePromise addMember(int x, int y, string allianceId, int memberId, int defenseScore)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("x", x);
			args.Add("y", y);
			args.Add("a", allianceId);
			args.Add("m", memberId);
			args.Add("d", defenseScore);

			return call("add_member", args);
		}

		/// <summary>
		/// Takes the member off the map.
		/// </summary>
		public static ResponsePromise removeMemberPlacement(string allianceId, int memberId)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("a", allianceId);
			args.Add("m", memberId);

			return call("remove_member_placement", args);
		}

		#region Helpers

		/// <summary>
		/// A false reply fails with ERROR_FAILURE. Any other reply goes straight to onSuccess.
		/// </summary>
		static ResponsePromise call(string action, Dictionary<string, object> args)
		{
			ResponsePromise promise = CYTATEC.instance.call("zonewar", action, args);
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
