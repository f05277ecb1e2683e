/*
 * Requests opponent lists and user lookups from the "pvp" service. bots and match add only the
 * filters the caller actually supplied. The helper turns a boolean-false response into
 * ERROR_PVP_FAILURE and passes every other response to onSuccess, with no resource comparison.
 */
using System;
using System.Collections.Generic;

using net;

using Random = UnityEngine.Random;

namespace rpc
{
	public class PVP
	{
		#region Error Codes

		public const int ERROR_PVP_FAILURE = 200;
		
		#endregion
		
		/// <summary>
		/// A count at or below 0, including the default -1, is left out, as are null or empty
		/// arrays. For example, bots(5, null, new[]{7}, new int[0]) sends only count 5 and include
		/// [7].
		/// </summary>
		public static ResponsePromise bots(int count = -1, int[] commandRanks = null, int[] includeUserIds = null, int[] excludeUserIds = null)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			if(count > 0)
			{
				data["count"] = count;
			}
			
			if(includeUserIds != null && includeUserIds.Length > 0)
			{
				data["include"] = includeUserIds;
			}
			
			if(excludeUserIds != null && excludeUserIds.Length > 0)
			{
				data["exclude"] = excludeUserIds;
			}
			
			if(commandRanks != null && commandRanks.Length > 0)
			{
				data["ranks"] = commandRanks;
			}
			
			return call("bots", data);
		}
		
		public static ResponsePromise lookup(int[] userIds)
		{
			string action = "lookup";
			
			Dictionary<string,object> data = new Dictionary<string, object>();
			// userIds is added as given, even when null or empty, unlike the filters in bots and
			// match.
			data.Add("uids", userIds);
			
			return call(action, data);
		}
		
		/// <summary>
		/// Applies the same omission rules as bots but has no rank filter, so "ranks" is never
		/// sent.
		/// </summary>
		public static ResponsePromise match(int count = -1, int[] includeUserIds = null, int[] excludeUserIds = null)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			if(count > 0)
			{
				data["count"] = count;
			}
			
			if(includeUserIds != null && includeUserIds.Length > 0)
			{
				data["include"] = includeUserIds;
			}
			
			if(excludeUserIds != null && excludeUserIds.Length > 0)
			{
				data["exclude"] = excludeUserIds;
			}
			
			return call("match", data);
		}
		#region Helpers
		
		static ResponsePromise call(string action, Dictionary<string, object> args = null)
		{
			ResponsePromise promise = CYTATEC.instance.call("pvp", action, args);
			promise.onResponse = (object response) =>
			{
				if ((response is bool) && (!((bool)response)))
				{
					promise.onFailure(ERROR_PVP_FAILURE);
					return;
				}
				
				promise.onSuccess(response);
			};
			
			return promise;
		}
		
		#endregion
	}
}
