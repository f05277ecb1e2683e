/*
 * Wraps the server's "mechs" actions as static client calls. Each public method packs its
 * arguments into a dictionary under short wire keys and hands it to the private call helper. Some
 * methods also pass the client's own resource array or point count. call sends the request through
 * CYTATEC.instance and installs a response handler. That handler rejects a false response and
 * compares the server's figures with the client's values. It then passes the response on to
 * onSuccess.
 */
using System.Collections.Generic;
using net;

namespace rpc {
public class Mechs {

	// client-side `failure` invocation occured, base value
	public const int ERROR_FAILURE = 200; // + net.ResponsePromise.ERROR_*

	public Mechs()
	{
	}

	public static net.ResponsePromise test_repair_costs(List<object> data)
	{
		Dictionary<string, object> args = new Dictionary<string, object> {
			{ "d", data }
		};
		// Passing null resources and -1 points turns off both client-side comparisons in call.
		// Most methods that do not spend anything use this pattern.
		return call("test_repair_costs", null, -1, args);
	}

	public static net.ResponsePromise buy(string id, bool bundle, int[] clientResources)
	{
		Dictionary<string, object> args = new Dictionary<string, object> {
			{ "id", id },
			{ "b", bundle }
		};
		// clientResources is forwarded only for comparison against the response. It is not sent in
		// args, so the server never sees it.
		return call("buy", clientResources, -1, args);
	}

	public static net.ResponsePromise sell(string id, int[] clientResources)
	{
		Dictionary<string, object> args = new Dictionary<string, object> {
			{ "id", id }
		};
		return call("sell", clientResources, -1, args);
	}

	public static net.ResponsePromise gift(string id, int[] clientResources)
	{
		Dictionary<string, object> args = new Dictionary<string, object> {
			{ "id", id }
		};
		return call("gift", clientResources, -1, args);
	}

	public static net.ResponsePromise equip(string mechId, string itemId)
	{
		Dictionary<string, object> args = new Dictionary<string, object> {
			{ "mech_id", mechId },
			{ "item_id", itemId }
		};
		return call("equip", null, -1, args);
	}

	public static net.ResponsePromise unequip(string mechId, string itemId)
	{
		Dictionary<string, object> args = new Dictionary<string, object> {
			{ "mech_id", mechId },
			{ "item_id", itemId }
		};
		return call("unequip", null, -1, args);
	}

	/// <summary>
	/// time, id and location go to the server, while clientResources stays local for the response
	/// comparison.
	/// </summary>
	public static net.ResponsePromise startRepair(string mechId, int[] clientResources, int[] clientCost, long time, bool auto, int id, string location)
	{
		Dictionary<string, object> args = new Dictionary<string, object> {
			{ "mech_id", mechId },
			{ "time", time },
			{ "auto", auto },
			{ "id", id },
			{ "l", location }
		};
		// The "cc" key is added only when a client cost exists, so a null clientCost means the key
		// is absent rather than sent as null.
		if (clientCost != null) {
			args["cc"] = clientCost;
		}
		return call("start_repair", clientResources, -1, args);
	}

	public static net.ResponsePromise completeRepair(string mechId, long time, bool auto)
	{
		Dictionary<string, object> args = new Dictionary<string, object> {
			{ "mech_id", mechId },
			{ "time", time },
			{ "auto", auto }
		};
		return call("complete_repair", null, -1, args);
	}

	public static net.ResponsePromise startUpgrade(string mechId, int[] clientResources, int clientPoints, long time, string location)
	{
		Dictionary<string, object> args = new Dictionary<string, object> {
			{ "mech_id", mechId },
			{ "time", time },
			{ "l", location }
		};
		// This is one of the few calls that also checks points: any clientPoints of 0 or more is
		// compared with the response, and -1 skips the check.
		return call("start_upgrade", clientResources, clientPoints, args);
	}

	public static net.ResponsePromise completeUpgrade(string mechId, int[] clientResources, long time, bool skip)
	{
		Dictionary<string, object> args = new Dictionary<string, object> {
			{ "mech_id", mechId },
			{ "time", time },
			{ "bribe", skip }
		};
		return call("complete_upgrade", clientResources, -1, args);
	}

	public static net.ResponsePromise upgradeSlot(string mechId, int slot, int level, int[] clientResources, int clientPoints, long time)
	{
		Dictionary<string, object> args = new Dictionary<string, object> {
			{ "mech_id", mechId },
			{ "slot", slot },
			{ "level", level },
			{ "time", time }
		};
		return call("upgrade_slot", clientResources, clientPoints, args);
	}

	public static net.ResponsePromise buyCertificate(string mechId, string certType, int clientPoints)
	{
		Dictionary<string, object> args = new Dictionary<string, object> {
			{ "mech_id", mechId },
			{ "cert", certType }
		};
		// Only points are checked here; no resource comparison is made.
		return call("buy_certificate", null, clientPoints, args);
	}

	public static net.ResponsePromise clearUpgradePending(string mechId)
	{
		Dictionary<string, object> args = new Dictionary<string, object> {
			{ "mech_id", mechId }
		};
		return call("clear_upgrade_pending", null, -1, args);
	}

	public static net.ResponsePromise skipRepairing(List<string> mechIds, int[] clientResources, long time, string location)
	{
		Dictionary<string, object> args = new Dictionary<string, object> {
			{ "mech_ids", mechIds.ToArray() },
			{ "time", time },
			{ "l", location }
		};
		return call("skip_repairing", clientResources, -1, args);
	}

	/// <summary>
	/// Builds exactly the same arguments as skipRepairing; the two differ only in the action name
	/// sent.
	/// </summary>
	public static net.ResponsePromise skipRepair(List<string> mechIds, int[] clientResources, long time, string location)
	{
		Dictionary<string, object> args = new Dictionary<string, object> {
			{ "mech_ids", mechIds.ToArray() },
			{ "time", time },
			{ "l", location }
		};
		return call("skip_repair", clientResources, -1, args);
	}

	public static net.ResponsePromise repair(string mechId)
	{
		Dictionary<string, object> args = new Dictionary<string, object> {
			{ "mech_id", mechId }
		};
		return call("repair", null, -1, args);
	}

	public static net.ResponsePromise setOrder(List<object> order, List<object> reinforcementOrder)
	{
		Dictionary<string, object> args = new Dictionary<string, object> {
			{ "order", order },
			{ "rorder", reinforcementOrder }
		};
		return call("set_order", null, -1, args);
	}

	// single power cell

	public static net.ResponsePromise usePowerCell(string id, bool inventory, long time)
	{
		Dictionary<string, object> args = new Dictionary<string, object> {
			{ "id", id },
			{ "i", inventory },
			{ "ts", time }
		};
		return call("use_power_cell", null, -1, args);
	}

	// multiple power cells

	public static net.ResponsePromise usePowerCells(Dictionary<string, long> id, long time)
	{
		Dictionary<string, object> args = new Dictionary<string, object> {
			{ "id", id },
			{ "ts", time }
		};
		return call("use_power_cells", null, -1, args);
	}

	// undo use of power cells

	public static net.ResponsePromise cancelPowerCells(Dictionary<string, long> ids, long time)
	{
		Dictionary<string, object> args = new Dictionary<string, object> {
			{ "ids", ids },
			{ "ts", time }
		};
		return call("cancel_power_cells", null, -1, args);
	}

	/// <summary>
	/// The args default to null, so a caller can send an action with no arguments.
	/// </summary>
	private static net.ResponsePromise call(string action, int[] clientResources, int clientPoints, Dictionary<string, object> args = null)
	{
		// The promise comes straight from CYTATEC, so the request is issued before the handler
		// below is attached.
		ResponsePromise promise = CYTATEC.instance.call("mechs", action, args);

		// Replaces the handler on the promise from CYTATEC, so the checks below run before anything
		// registered by callers through onSuccess or onFailure.
		promise.onResponse = delegate(object response) {
			// Only a boolean false counts as a failure here. It reports ERROR_FAILURE (200) and
			// returns without running the comparisons or onSuccess. A true or null response falls
			// through to the checks below.
			if (response is bool && !(bool)response) {
				promise.onFailure(ERROR_FAILURE);
				return;
			}
			if (clientResources != null) {
				// The comparison receives the promise itself, so it can report mismatches through
				// it. Its result only decides whether the "rigs" entry is checked next.
				bool clientErrored = utils.SyncUtils.compareResources(promise, response, clientResources);
				if (!clientErrored && response != null && response is Dictionary<string, object> && ((Dictionary<string, object>)response).ContainsKey("rigs")) {
					Logger.Crash(((Dictionary<string, object>) response)["rigs"].ToString());
				}
			}
			// A clientPoints of 0 still triggers the comparison, because only negative values skip
			// it.
			if (clientPoints >= 0) {
				utils.SyncUtils.comparePoints(promise, response, clientPoints);
			}
			// onSuccess runs after the comparisons whatever they reported, so any side effects of
			// those checks happen before success handlers see the response.
			promise.onSuccess(response);
		};

		return promise;
	}
}
}
