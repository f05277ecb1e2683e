using System.Collections.Generic;

using net;

namespace rpc
{
	/// <summary>
	/// The alliance's cooperative battles on the "coop_battle" service.
	/// </summary>
	public class CoopBattle
	{
		/// <summary>
		/// The members' attacks on the battle's target: data.p maps each member's id to the percents
		/// its attacks scored.
		/// </summary>
		public static ResponsePromise fetch(string allianceId, int targetId)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("id", allianceId);
			args.Add("target", targetId);

			return CYTATEC.instance.call("coop_battle", "fetch", args);
		}
	}
}
