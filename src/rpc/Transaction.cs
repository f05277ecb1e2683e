using System.Collections.Generic;

using net;

namespace rpc
{
	/// <summary>
	/// The player's transactions on the "transaction" service: the inbox of messages, invasions
	/// and replays, and the records the client leaves on another player (a scout).
	/// </summary>
	public class Transaction
	{
		/// <summary>
		/// Records a transaction of the given type on the target user, with its data.
		/// </summary>
		public static ResponsePromise create(int targetUserId, string type, string data)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("uid", targetUserId);
			args.Add("type", type);
			args.Add("data", data);

			return call("create", args);
		}

		public static ResponsePromise destroy(int transactionId)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("id", transactionId);

			return call("destroy", args);
		}

		/// <summary>
		/// Reads the inbox after the transaction id since (-1 for all of it). A type keeps only
		/// the transactions of that type and a sender only those it sent; null leaves either out.
		/// </summary>
		public static ResponsePromise inbox(int since, string type, string sender)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			if (since >= 0)
			{
				args.Add("since", since);
			}
			if (type != null)
			{
				args.Add("type", type);
			}
			if (sender != null)
			{
				args.Add("sender", sender);
			}

			return call("inbox", args);
		}

		#region Helpers

		static ResponsePromise call(string action, Dictionary<string, object> args)
		{
			return CYTATEC.instance.call("transaction", action, args);
		}

		#endregion
	}
}
