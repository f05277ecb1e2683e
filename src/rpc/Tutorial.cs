using System.Collections.Generic;

using net;

namespace rpc
{
	/// <summary>
	/// The tutorial's state on the "tutorial" service.
	/// </summary>
	public class Tutorial
	{
		/// <summary>
		/// Sets whether the speech bubble of the given id has been shown.
		/// </summary>
		public static ResponsePromise bubble(int bubbleId, bool shown)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("id", bubbleId);
			args.Add("shown", shown);

			return CYTATEC.instance.call("tutorial", "bubble", args);
		}
	}
}
