/*
 * Sends combat statistics to the server's "stats" service and turns its reply into success or
 * failure on the returned promise; combat_log packs the values, plus the manifest revision, into
 * an argument map for call.
 */
using System.Collections.Generic;
using UnityEngine;
using net;

namespace rpc 
{
	public class Stats 
	{
		public const int ERROR_STATS_FAILURE = 200;
		public Stats()
		{
		}

		public static net.ResponsePromise combat_log(Dictionary<string, float> log, long seconds, int startingXp, int xpGained,
                                                    int targetUid, string metaKey)
        {
            string action = "combat_log";
            Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("log", log);
			args.Add("seconds", seconds);
			args.Add("startingXp", startingXp);
			// The xpGained parameter goes out under the key "xpDelta".
			args.Add("xpDelta", xpGained);
			args.Add("version", utils.ManifestManager.revision);
			args.Add("target", targetUid);
			args.Add("meta", metaKey);

            return call(action, args);
        }
			
        private static ResponsePromise call(string action, Dictionary<string, object> args)
        {
            ResponsePromise promise = net.CYTATEC.instance.call("stats", action, args);
            // Assigning onResponse replaces any handler already on the promise.
            promise.onResponse = delegate(object response)
            {

                // Only a boxed false fails, with code 200; null, true or any non-bool reply goes
                // to onSuccess.
                if ((response as bool?) == false)
                {
                    promise.onFailure(ERROR_STATS_FAILURE);
                }
                else
                {
                    promise.onSuccess(response);
                }
            };
            return promise;
        }
    }
}
