using System.Collections.Generic;

namespace net.rpc
{
	/// <summary>
	/// The session on the "session" service. refresh keeps the session token alive and is
	/// answered with its new time to live, {ttl}.
	/// </summary>
	public class Session
	{
		public static ResponsePromise refresh()
		{
			return CYTATEC.instance.call("session", "refresh", null);
		}
	}
}
