/*
 * Sends objective progress actions to the "objectives" service, building a small dictionary per
 * action and handing it to the local call helper. The helper marks a boolean-false response as a
 * failure with ERROR_FAILURE and compares resources when complete passes client values. Any other
 * response is reported as a success.
 */
using System;
using System.Collections.Generic;
using net;
using Random = UnityEngine.Random;

namespace rpc
{
	public class Objectives
	{
		#region Error Codes
		
		public const int ERROR_FAILURE = 200;
		
		#endregion
		
		public static ResponsePromise in_progress(string id, bool set, long time)
		{
			Dictionary<string, object> data = 
				new Dictionary<string, object>() 
			{ 
				{ "id", id},
				{ "set",set},
				{ "time", time }
			};
			
			// Argument order differs from Meta's helper: clientResources comes before the
			// dictionary, and null here means no resource comparison.
			return call("in_progress", null, data);
		}
		
		public static ResponsePromise done(string id, long time)
		{
			Dictionary<string, object> data = 
				new Dictionary<string, object>() 
			{ 
				{ "id", id},
				{ "time", time }
			};
			
			return call("done", null, data);
		}
		
		public static ResponsePromise complete(string id, int[] clientResources)
		{
			Dictionary<string, object> data = 
				new Dictionary<string, object>() 
			{ 
				{ "id", id},
			};
			
			// complete is the only action here that forwards clientResources, so only its response
			// is compared against client values.
			return call("complete", clientResources, data);
		}
		
		public static ResponsePromise clear_new(bool items)
		{
			Dictionary<string, object> data =
				new Dictionary<string, object>()
			{
					{ "i", items},
			};
			
			// The flag is sent under the short key "i".
			return call("clear_new", null, data);
		}
		
		#region Helpers
		
		static ResponsePromise call(string action, int[] clientResources, Dictionary<string, object> args = null)
		{
			ResponsePromise promise = CYTATEC.instance.call("objectives", action, args);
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
