using System.Collections.Generic;

using net;

namespace rpc
{
	/// <summary>
	/// The player's boosts on the "boosts" service.
	/// </summary>
	public class Boosts
	{
		/// <summary>
		/// Drops the boosts that expired on the client.
		/// </summary>
		public static ResponsePromise remove(string[] boostIds)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("ids", boostIds);

			return CYTATEC.instance.call("boosts", "remove", args);
		}
	}
}
