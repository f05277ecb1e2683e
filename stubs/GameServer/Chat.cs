// Stand-in for the game's chat server: the XMPP subset that daltezo.chat.ChatController speaks, over
// TCP on 127.0.0.1. A stream is opened, the user signs in with jabber:iq:auth (the session's user id
// and its game session token, which Rpc checks); jabber:iq:roster reads and sets the user's roster
// with its groups ("blocked" holds the mutes), kept in the players folder (chat/<id>.json); a
// presence to room@service/nick joins a room (global, or an alliance's, named by the alliance id,
// for its members only), whose subject, the message of the day, is the alliance's description; a
// groupchat message with a body goes to every occupant of the room, from room/nick with the sender's
// name (http://jabber.org/protocol/nick).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace GameServer
{
	public sealed class Chat : IDisposable
	{
		public const string DOMAIN = "localhost";
		static readonly XNamespace CLIENT = "jabber:client";
		static readonly XNamespace AUTH = "jabber:iq:auth";
		static readonly XNamespace ROSTER = "jabber:iq:roster";
		static readonly XNamespace NICK = "http://jabber.org/protocol/nick";

		sealed class Client
		{
			public Stream Stream;
			public int Uid;
			public string Name;
			public readonly HashSet<string> Rooms = new HashSet<string>();

			public void Send(string xml)
			{
				byte[] bytes = Encoding.UTF8.GetBytes(xml);
				lock (this)
				{
					Stream.Write(bytes, 0, bytes.Length);
				}
			}
		}

		readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
		readonly Players m_players;
		// the game server's RPC, whose sessions sign the users in, and whose calls each stanza waits
		// for (they write the files that the chat reads)
		readonly Rpc m_rpc;
		// each room's occupants by nick
		readonly Dictionary<string, Dictionary<string, Client>> m_rooms = new Dictionary<string, Dictionary<string, Client>>();

		public int Port { get; }

		// Listens on a free port.
		public Chat(Players players, Rpc rpc)
		{
			m_players = players;
			m_rpc = rpc;
			m_listener.Start();
			Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
			new Thread(Listen) { IsBackground = true }.Start();
		}

		void Listen()
		{
			while (true)
			{
				TcpClient tcp;
				try
				{
					tcp = m_listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
			}
		}

		void Serve(TcpClient tcp)
		{
			Client client = new Client { Stream = tcp.GetStream() };
			try
			{
				XmlReader reader = XmlReader.Create(client.Stream, new XmlReaderSettings { IgnoreWhitespace = true });
				reader.MoveToContent();
				client.Send("<?xml version='1.0'?><stream:stream xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' from='" + DOMAIN + "' id='" + Guid.NewGuid().ToString("N") + "' version='1.0'>"
					+ "<stream:features><auth xmlns='http://jabber.org/features/iq-auth'/></stream:features>");
				while (reader.Read() && reader.NodeType == XmlNodeType.Element)
				{
					XElement stanza = ReadStanza(reader);
					lock (m_rpc)
					{
						Answer(client, stanza);
					}
				}
			}
			catch (Exception e) when (e is IOException || e is XmlException || e is ObjectDisposedException)
			{
			}
			lock (m_rpc)
			{
				foreach (string room in new List<string>(client.Rooms))
				{
					Leave(client, room);
				}
			}
			tcp.Close();
		}

		// The stanza that starts at the reader's element, read up to its end and not past it (the next
		// one may not have come yet).
		static XElement ReadStanza(XmlReader reader)
		{
			XElement current = null;
			do
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					XElement element = new XElement(XName.Get(reader.LocalName, reader.NamespaceURI));
					bool empty = reader.IsEmptyElement;
					while (reader.MoveToNextAttribute())
					{
						if (reader.NamespaceURI != "http://www.w3.org/2000/xmlns/")
						{
							element.SetAttributeValue(XName.Get(reader.LocalName, reader.NamespaceURI), reader.Value);
						}
					}
					if (current != null)
					{
						current.Add(element);
					}
					if (!empty)
					{
						current = element;
					}
					else if (current == null)
					{
						return element;
					}
				}
				else if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA)
				{
					current.Add(new XText(reader.Value));
				}
				else if (reader.NodeType == XmlNodeType.EndElement)
				{
					if (current.Parent == null)
					{
						return current;
					}
					current = current.Parent;
				}
			}
			while (reader.Read());
			throw new IOException("the stream ended");
		}

		void Answer(Client client, XElement stanza)
		{
			string type = (string)stanza.Attribute("type");
			string to = (string)stanza.Attribute("to");
			string id = (string)stanza.Attribute("id");
			if (stanza.Name == CLIENT + "iq" && stanza.Element(AUTH + "query") != null && type == "set")
			{
				XElement query = stanza.Element(AUTH + "query");
				int uid;
				int.TryParse((string)query.Element(AUTH + "username"), out uid);
				Dictionary<string, object> player = uid > 0 && m_rpc.SessionUser((string)query.Element(AUTH + "password")) == uid ? m_players.Load(uid) : null;
				if (player == null)
				{
					client.Send("<iq type='error' id='" + id + "'><error type='auth'><not-authorized xmlns='urn:ietf:params:xml:ns:xmpp-stanzas'/></error></iq>");
					return;
				}
				client.Uid = uid;
				client.Name = player["name"].ToString();
				client.Send("<iq type='result' id='" + id + "'/>");
			}
			else if (client.Uid == 0)
			{
				client.Send("<stream:error><not-authorized xmlns='urn:ietf:params:xml:ns:xmpp-streams'/></stream:error></stream:stream>");
				throw new IOException("not signed in");
			}
			else if (stanza.Name == CLIENT + "iq" && stanza.Element(ROSTER + "query") != null)
			{
				Dictionary<string, object> roster = m_players.LoadRecord("chat", client.Uid.ToString()) ?? new Dictionary<string, object>();
				if (type == "set")
				{
					foreach (XElement item in stanza.Element(ROSTER + "query").Elements(ROSTER + "item"))
					{
						string jid = (string)item.Attribute("jid");
						roster.Remove(jid);
						if ((string)item.Attribute("subscription") != "remove")
						{
							List<object> groups = new List<object>();
							foreach (XElement group in item.Elements(ROSTER + "group"))
							{
								groups.Add(group.Value);
							}
							roster[jid] = new Dictionary<string, object> { { "name", (string)item.Attribute("name") }, { "groups", groups } };
						}
					}
					m_players.SaveRecord("chat", client.Uid.ToString(), roster);
					// A roster set is answered only with a bare result, and no roster push goes to
					// the user's sessions; a standard XMPP server sends that push after each
					// change.
					client.Send("<iq type='result' id='" + id + "'/>");
					return;
				}
				XElement result = new XElement(ROSTER + "query");
				foreach (KeyValuePair<string, object> pair in roster)
				{
					Dictionary<string, object> entry = (Dictionary<string, object>)pair.Value;
					// Every item is returned with subscription 'none', whatever was stored or set;
					// a standard XMPP server reports the subscription state it keeps for each
					// contact.
					XElement item = new XElement(ROSTER + "item", new XAttribute("jid", pair.Key), new XAttribute("subscription", "none"));
					if (entry["name"] != null)
					{
						item.Add(new XAttribute("name", entry["name"]));
					}
					foreach (object group in (List<object>)entry["groups"])
					{
						item.Add(new XElement(ROSTER + "group", group));
					}
					result.Add(item);
				}
				client.Send("<iq type='result' id='" + id + "'>" + result.ToString(SaveOptions.DisableFormatting) + "</iq>");
			}
			else if (stanza.Name == CLIENT + "presence" && to != null && to.Contains("/"))
			{
				string room = to.Substring(0, to.IndexOf('/'));
				if (type == "unavailable")
				{
					Leave(client, room);
				}
				else if (MayJoin(client, room))
				{
					Join(client, room);
				}
				else
				{
					client.Send("<presence type='error' from='" + Escape(to) + "'><error type='auth'><forbidden xmlns='urn:ietf:params:xml:ns:xmpp-stanzas'/></error></presence>");
				}
			}
			else if (stanza.Name == CLIENT + "message" && type == "groupchat" && to != null && client.Rooms.Contains(to))
			{
				string body = (string)stanza.Element(CLIENT + "body");
				if (!string.IsNullOrWhiteSpace(body))
				{
					Broadcast(to, Message(to, client, body));
				}
			}
		}

		// The global room is open to all; an alliance's room to its members.
		bool MayJoin(Client client, string room)
		{
			string name = room.Substring(0, Math.Max(0, room.IndexOf('@')));
			if (name == "global")
			{
				return true;
			}
			Dictionary<string, object> alliance = name.Length > 0 && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 ? m_players.LoadRecord("alliances", name) : null;
			return alliance != null && ((Dictionary<string, object>)alliance["members"]).ContainsKey(client.Uid.ToString());
		}

		// The joiner hears the occupants' presences, its own last, then the room's subject; the others
		// hear the joiner's.
		void Join(Client client, string room)
		{
			Dictionary<string, Client> occupants;
			if (!m_rooms.TryGetValue(room, out occupants))
			{
				m_rooms[room] = occupants = new Dictionary<string, Client>();
			}
			occupants[client.Uid.ToString()] = client;
			client.Rooms.Add(room);
			foreach (Client other in occupants.Values)
			{
				if (other != client)
				{
					client.Send(Presence(room, other, null));
					other.Send(Presence(room, client, null));
				}
			}
			client.Send(Presence(room, client, null));
			Dictionary<string, object> alliance = room.StartsWith("global@") ? null : m_players.LoadRecord("alliances", room.Substring(0, room.IndexOf('@')));
			string subject = alliance != null && alliance.ContainsKey("description") ? alliance["description"] as string : null;
			client.Send("<message type='groupchat' from='" + Escape(room) + "'><subject>" + Escape(subject ?? "") + "</subject></message>");
		}

		void Leave(Client client, string room)
		{
			Dictionary<string, Client> occupants;
			if (client.Rooms.Remove(room) && m_rooms.TryGetValue(room, out occupants))
			{
				Broadcast(room, Presence(room, client, "unavailable"));
				occupants.Remove(client.Uid.ToString());
			}
		}

		void Broadcast(string room, string xml)
		{
			foreach (Client occupant in m_rooms[room].Values)
			{
				try
				{
					occupant.Send(xml);
				}
				catch (Exception e) when (e is IOException || e is ObjectDisposedException)
				{
				}
			}
		}

		static string Presence(string room, Client occupant, string type)
		{
			// The resource in the occupant's address is the user id, not the nick that the joining
			// presence asked for. A standard multi-user chat room addresses occupants by their
			// chosen nick and rejects a nick already in use, which this code neither does nor
			// checks.
			return "<presence from='" + Escape(room + "/" + occupant.Uid) + "'" + (type == null ? "" : " type='" + type + "'") + "><nick xmlns='" + NICK.NamespaceName + "'>" + Escape(occupant.Name) + "</nick></presence>";
		}

		static string Message(string room, Client sender, string body)
		{
			return "<message type='groupchat' from='" + Escape(room + "/" + sender.Uid) + "'><body>" + Escape(body) + "</body><nick xmlns='" + NICK.NamespaceName + "'>" + Escape(sender.Name) + "</nick></message>";
		}

		static string Escape(string text)
		{
			return System.Security.SecurityElement.Escape(text);
		}

		public void Dispose()
		{
			m_listener.Stop();
		}
	}
}
