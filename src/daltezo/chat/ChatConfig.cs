namespace daltezo.chat
{
	/// <summary>
	/// The chat account and server of the session: the XMPP domain with a BOSH URI or a host and
	/// port, the user's handle, name and password (the session token), and the alliance whose
	/// room the user joins.
	/// </summary>
	public class ChatConfig
	{
		public const int DEFAULT_PORT = 5222;

		public string UserHandle;
		public string UserName;
		public string Password;
		public string ChatServiceName;
		public string XmppResource;
		public string XmppDomain;
		public string XmppBoshUri;
		public string XmppHostname;
		public int XmppPort = DEFAULT_PORT;
		public string AllianceId;

		/// <summary>
		/// A server to connect to: a domain with a BOSH URI or a host name.
		/// </summary>
		public bool hasServer()
		{
			return !string.IsNullOrEmpty(XmppDomain)
				&& (!string.IsNullOrEmpty(XmppBoshUri) || !string.IsNullOrEmpty(XmppHostname));
		}
	}
}
