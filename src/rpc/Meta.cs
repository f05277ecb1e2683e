/*
 * Wraps each server-side "meta" action in a static method that packs its arguments into a
 * string-keyed dictionary and hands it to the shared call helper at the bottom. Most sector
 * methods send the same core keys ("id" for the sector, "state", and "ts" for the time), plus a
 * short extra key for some actions. The pending_ methods instead forward a dictionary the caller
 * built. The helper sends the request through CYTATEC.instance under the "meta" service and
 * installs a response handler on the returned promise. That handler turns a boolean false into
 * ERROR_FAILURE, optionally compares resources and points against client values, and then reports
 * success.
 */
using System.Collections.Generic;

using net;
using world;
namespace rpc
{
	public class Meta
	{
		#region Error Codes

		/// <summary>
		/// Code passed to the promise's failure callback when the server answers with a boolean
		/// false; Objectives and PVP define the same value under their own constants.
		/// </summary>
		public const int ERROR_FAILURE = 200;

		#endregion

		/// <summary>
		/// Sends the value returned by metaMap.MetaData.save() at the moment the request is built,
		/// under the single key "data".
		/// </summary>
		public static ResponsePromise set()
		{
			world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);

			string action = "set";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("data", metaMap.MetaData.save());

			return call(action, data, null);
		}

		/// <summary>
		/// Sends only the stage number, under key "s"; no sector id or timestamp goes with a reset.
		/// </summary>
		public static ResponsePromise reset(int stage)
		{
			string action = "reset";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("s", stage);

			return call(action, data, null);
		}

		/// <summary>
		/// Like the other pending_ methods, passes the caller's dictionary through unchanged, so
		/// the caller decides which keys the server receives; with null resources and no points,
		/// only the boolean-false check runs on the response.
		/// </summary>
		public static ResponsePromise pending_win(Dictionary<string, object> data)
		{
			return call("pending_win", data, null);
		}

		public static ResponsePromise pending_unlock(Dictionary<string, object> data)
		{
			return call("pending_unlock", data, null);
		}

		/// <summary>
		/// Forwards clientResources, so when the response arrives the helper compares it against
		/// these client-side values before reporting success; a null array skips that step.
		/// </summary>
		public static ResponsePromise pending_claim(Dictionary<string, object> data, int[] clientResources)
		{
			return call("pending_claim", data, clientResources);
		}

		/// <summary>
		/// Key "ct" carries claimTime here, while arena_win and arena_loss reuse "ct" for a
		/// cooldown and loss uses "cd"; a key's meaning depends on the action, so renaming one
		/// method's key does not carry over to the others.
		/// </summary>
		public static ResponsePromise win(int sectorId, string state, long time, long claimTime)
		{
			string action = "win";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);
			data.Add("ct", claimTime);

			return call(action, data, null);
		}

		public static ResponsePromise arena_win(int sectorId, string state, long time, long cooldownTime)
		{
			string action = "arena_win";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);
			data.Add("ct", cooldownTime);

			return call(action, data, null);
		}

		public static ResponsePromise arena_loss(int sectorId, string state, long time, long cooldownTime)
		{
			string action = "arena_loss";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);
			data.Add("ct", cooldownTime);

			return call(action, data, null);
		}
		
		public static ResponsePromise pending_arena_unlock(Dictionary<string, object> data)
		{
			return call("pending_arena_unlock", data, null);
		}
		
		public static ResponsePromise arena_unlock(int sectorId, string state, long time)
		{
			string action = "arena_unlock";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);
			
			return call(action, data, null);
		}
		
		public static ResponsePromise pending_arena(Dictionary<string, object> data)
		{
			return call("pending_arena", data, null);
		}
		
		public static ResponsePromise arena_cooldown_complete(int sectorId, string state, long time)
		{
			string action = "arena_cooldown_complete";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);
			
			return call(action, data, null);
		}

		public static ResponsePromise pending_enemy_to_unscanned(Dictionary<string, object> data)
		{
			return call("pending_enemy_to_unscanned", data, null);
		}
		
		public static ResponsePromise enemy_to_unscanned(int sectorId, string state, long time)
		{
			string action = "enemy_to_unscanned";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);
			
			return call(action, data, null);
		}

		public static ResponsePromise pending_loss(Dictionary<string, object> data)
		{
			return call("pending_loss", data, null);
		}

		public static ResponsePromise loss(int sectorId, string state, long time, long cooldown)
		{
			string action = "loss";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);
			data.Add("cd", cooldown);

			return call(action, data, null);
		}

		/// <summary>
		/// Sends only the sector id, with no state or timestamp.
		/// </summary>
		public static ResponsePromise threat_loss(int sectorId)
		{
			string action = "threat_loss";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			
			return call(action, data, null);
		}

		/// <summary>
		/// The bribe flag goes under "b", and clientResources is forwarded so the response is
		/// compared against the client's resource values.
		/// </summary>
		public static ResponsePromise cooldown(int sectorId, string state, long time, bool bribe, int[] clientResources)
		{
			string action = "cooldown";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);
			data.Add("b", bribe);

			return call(action, data, clientResources);
		}

		/// <summary>
		/// Forwards clientResources like cooldown, while operation_complete below sends none.
		/// </summary>
		public static ResponsePromise start_operation(int sectorId, string state, long time, int[] clientResources)
		{
			string action = "start_operation";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);
			
			return call(action, data, clientResources);
		}

		public static ResponsePromise pending_operation(Dictionary<string, object> data, int[] clientResources)
		{
			return call("pending_operation", data, clientResources);
		}

		public static ResponsePromise operation_complete(int sectorId, string state, long time)
		{
			string action = "operation_complete";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);

			return call(action, data, null);
		}

		/// <summary>
		/// Rewards are optional: a null array leaves "r" out entirely, so operation_collect(3, s,
		/// null, t, res) sends only id, state and ts. The indexer is used rather than Add, but "r"
		/// is not set earlier, so both behave the same here.
		/// </summary>
		public static ResponsePromise operation_collect(int sectorId, string state, int[] rewards, long time, int[] clientResources)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);

			if (rewards != null)
			{
				data["r"] = rewards;
			}

			return call("operation_collect", data, clientResources);
		}

		/// <summary>
		/// Unlike the sector methods, "id" here holds the enemy id and "tid" carries the
		/// transaction id; no state is sent.
		/// </summary>
		public static ResponsePromise loss_from_attack(int enemy_id, int transactionId, long time)
		{
			string action = "loss_from_attack";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", enemy_id);
			data.Add("tid", transactionId);
			data.Add("ts", time);

			return call(action, data, null);
		}

		public static ResponsePromise pending_revenge_attack(Dictionary<string, object> data)
		{
			return call("pending_revenge_attack", data, null);
		}

		/// <summary>
		/// Sends the sector under "id" and the enemy under "e"; threat and invaded use the same
		/// layout.
		/// </summary>
		public static ResponsePromise revenge_attack(int sectorId, int enemyId, string state, long time)
		{
			string action = "revenge_attack";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("e", enemyId);
			data.Add("state", state);
			data.Add("ts", time);

			return call(action, data, null);
		}

		public static ResponsePromise pending_revenge_attack_complete(Dictionary<string, object> data)
		{
			return call("pending_revenge_attack_complete", data, null);
		}

		public static ResponsePromise revenge_attack_complete(int sectorId, string state, long time)
		{
			string action = "revenge_attack_complete";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);

			return call(action, data, null);
		}

		/// <summary>
		/// The availability flag is sent as a boolean under "a" alongside the usual id, state and
		/// ts.
		/// </summary>
		public static ResponsePromise rewards_available(int sectorId, string state, long time, bool available)
		{
			string action = "rewards_available";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);
			data.Add("a", available);

			return call(action, data, null);
		}

		public static ResponsePromise pending_threat(Dictionary<string, object> data)
		{
			return call("pending_threat", data, null);
		}

		public static ResponsePromise threat(int sectorId, int enemyId, string state, long time)
		{
			string action = "threat";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("e", enemyId);
			data.Add("state", state);
			data.Add("ts", time);
			return call(action, data, null);
		}

		public static ResponsePromise pending_invasion(Dictionary<string, object> data)
		{
			return call("pending_invasion", data, null);
		}

		public static ResponsePromise invaded(int sectorId, int enemyId, string state, long time)
		{
			string action = "invaded";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("e", enemyId);
			data.Add("state", state);
			data.Add("ts", time);
			
			return call(action, data, null);
		}

		/// <summary>
		/// Only the sector id and time are sent; no state accompanies a delayed unlock.
		/// </summary>
		public static ResponsePromise delayed_sector_unlock(int sectorId, long time)
		{
			string action = "delayed_sector_unlock";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("ts", time);

			return call(action, data, null);
		}

		/// <summary>
		/// The parameter named data is a string sent under key "data", so the request dictionary is
		/// named args here to avoid the clash.
		/// </summary>
		public static ResponsePromise unlock(int sectorId, string state, string data, long time)
		{
			string action = "unlock";
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("id", sectorId);
			args.Add("state", state);
			args.Add("data", data);
			args.Add("ts", time);

			return call(action, args, null);
		}

		/// <summary>
		/// Here "id" holds a zone number, not a sector id.
		/// </summary>
		public static ResponsePromise unlock_zone(int zone, long time)
		{
			string action = "unlock_zone";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", zone);
			data.Add("ts", time);

			return call(action, data, null);
		}

		/// <summary>
		/// The win flag goes under "w", and no timestamp is sent.
		/// </summary>
		public static ResponsePromise lock_zone(int zone, bool win)
		{
			string action = "lock_zone";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", zone);
			data.Add("w", win);
			
			return call(action, data, null);
		}

		/// <summary>
		/// The enemy id goes under "eid" and findNew under "fn"; scan_complete sends the same keys
		/// plus "data" and also forwards clientResources.
		/// </summary>
		public static ResponsePromise scan(int sectorId, string state, int id, long time, bool findNew)
		{
			string action = "scan";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);
			data.Add("eid", id);
			data.Add("fn", findNew);

			return call(action, data, null);
		}

		/// <summary>
		/// data may be any object and is added even when null, so the key "data" is present in
		/// every scan_complete request.
		/// </summary>
		public static ResponsePromise scan_complete(int sectorId, string state, int id, long time, object data, bool findNew, int[] clientResources)
		{
			string action = "scan_complete";
			Dictionary<string, object> values = new Dictionary<string, object>();
			values.Add("id", sectorId);
			values.Add("state", state);
			values.Add("ts", time);
			values.Add("eid", id);
			values.Add("data", data);
			values.Add("fn", findNew);

			return call(action, values, clientResources);
		}

		/// <summary>
		/// Sends only the enemy id under "eid", with no sector or time.
		/// </summary>
		public static ResponsePromise find_enemy(int id)
		{
			string action = "find_enemy";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("eid", id);

			return call(action, data, null);
		}

		public static ResponsePromise find_arena_enemy(int sectorId, string state, long time)
		{
			string action = "find_arena_enemy";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);
			
			return call(action, data, null);
		}

		public static ResponsePromise claim(int sectorId, string state, long time)
		{
			string action = "claim";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);

			return call(action, data, null);
		}

		public static ResponsePromise unlock_challenge(int sectorId, string state, long time)
		{
			string action = "unlock_challenge";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);
			
			return call(action, data, null);
		}

		/// <summary>
		/// The method name differs from the action string: the server receives "set_state".
		/// </summary>
		public static ResponsePromise set_sector_state(int sectorId, string state, long time)
		{
			string action = "set_state";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);
			
			return call(action, data, null);
		}

		/// <summary>
		/// Sends an empty argument dictionary, since the action needs no parameters.
		/// </summary>
		public static ResponsePromise update_players()
		{
			return call("update_players", new Dictionary<string, object>(), null);
		}

		/// <summary>
		/// The only method that passes points, so it is the only one that reaches the helper's
		/// points comparison; a points value of 0 would skip it.
		/// </summary>
		public static ResponsePromise pending_unlock_black_market(Dictionary<string, object> data, int[] clientResources, int points)
		{
			return call("pending_unlock_black_market", data, clientResources, points);
		}

		public static ResponsePromise unlock_black_market(int sectorId, string state, long time)
		{
			string action = "unlock_black_market";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);
			
			return call(action, data, null);
		}
		
		public static ResponsePromise start_black_market_search(int sectorId, string state, long time)
		{
			string action = "start_black_market_search";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);
			
			return call(action, data, null);
		}

		public static ResponsePromise pending_black_market_search_complete(Dictionary<string, object> data)
		{
			return call("pending_black_market_search_complete", data, null);
		}
		
		public static ResponsePromise black_market_search_complete(int sectorId, string state, long time)
		{
			string action = "black_market_search_complete";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);
			
			return call(action, data, null);
		}

		/// <summary>
		/// cooldownTime goes under "d", a third key name for a cooldown alongside "ct" and "cd".
		/// </summary>
		public static ResponsePromise black_market_return_complete(int sectorId, string state, long time, long cooldownTime)
		{
			string action = "black_market_return_complete";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);
			data.Add("d", cooldownTime);
			
			return call(action, data, null);
		}

		/// <summary>
		/// Writes the current server time into the caller's own dictionary under "time" before
		/// sending, replacing any existing "time" entry; the caller's dictionary keeps that key
		/// afterwards.
		/// </summary>
		public static ResponsePromise pending_black_market_cooldown_complete(Dictionary<string, object> data, int[] clientResources)
		{
			data["time"] = utils.TimeUtils.getServerTime();
			return call("pending_black_market_cooldown_complete", data, clientResources);
		}
		
		public static ResponsePromise black_market_cooldown_complete(int sectorId, string state, long time)
		{
			string action = "black_market_cooldown_complete";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);
			
			return call(action, data, null);
		}

		public static ResponsePromise operation_upgrade(int sectorId, string state, long time, int[] clientResources)
		{
			string action = "operation_upgrade";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);
			
			return call(action, data, clientResources);
		}
		
		/// <summary>
		/// No state is sent when starting an upgrade, only id, ts and the forwarded resources.
		/// </summary>
		public static ResponsePromise start_operation_upgrade(int sectorId, long time, int[] clientResources)
		{
			string action = "start_operation_upgrade";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("ts", time);
			
			return call(action, data, clientResources);
		}
		
		public static ResponsePromise pending_operation_upgrade(Dictionary<string, object> data, int[] clientResources)
		{
			return call("pending_operation_upgrade", data, clientResources);
		}

		public static ResponsePromise pending_black_market_close(Dictionary<string, object> data)
		{
			return call("pending_black_market_close", data, null);
		}
		
		public static ResponsePromise black_market_close(int sectorId, string state, long time)
		{
			string action = "black_market_close";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("state", state);
			data.Add("ts", time);
			
			return call(action, data, null);
		}

		/// <summary>
		/// Sends the sector id and item string as given, with no timestamp.
		/// </summary>
		public static ResponsePromise purchase(int sectorId, string item)
		{
			string action = "purchase";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", sectorId);
			data.Add("item", item);
			
			return call(action, data, null);
		}

		/// <summary>
		/// Sends only the type string.
		/// </summary>
		public static ResponsePromise clear_new_items(string type)
		{
			string action = "clear_new_items";
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("type", type);
			
			return call(action, data, null);
		}

		public static ResponsePromise clear_scouts()
		{
			return call("clear_scouts", new Dictionary<string, object>(), null);
		}

		#region Helpers
		
		/// <summary>
		/// Shared by every method above. The request is issued first, and the handler is attached
		/// to the returned promise afterwards. points defaults to 0, so callers that omit it skip
		/// the points check.
		/// </summary>
		static ResponsePromise call(string action, Dictionary<string, object> args, int[] clientResources, int points = 0)
		{
			ResponsePromise promise = CYTATEC.instance.call("meta", action, args);
			// The handler captures clientResources and points from this call, so each promise is
			// compared against the values passed with its own request.
			promise.onResponse = (object response) =>
			{
				// Only a boolean false counts as failure. A true value, null or any other object
				// falls through to the checks and to onSuccess. The return keeps onSuccess from
				// also being called.
				if ((response is bool) && (!((bool)response)))
				{
					promise.onFailure(ERROR_FAILURE);
					return;
				}
				
				if (clientResources != null)
				{
					// Receives the promise itself along with the response and client values; in
					// this flow onSuccess is still called afterwards.
					utils.SyncUtils.compareResources(promise, response, clientResources);
				}

				if (points != 0)
				{
					utils.SyncUtils.comparePoints(promise, response, points);
				}

				// Reached for every response except a boolean false, after any comparisons have
				// run.
				promise.onSuccess(response);
			};
			
			return promise;
		}
		
		#endregion
	}
}
