using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace daltezo.chat
{
	/// <summary>
	/// An XMPP stream to the chat server over TCP. A thread of its own connects, opens the stream
	/// and reads the server's stanzas into a queue, which Receive hands to the game's thread; a
	/// null stanza there means that the stream has ended.
	/// </summary>
	public class XmppStream
	{
		private TcpClient m_tcp = new TcpClient();
		private Stream m_stream;
		private Queue<XElement> m_incoming = new Queue<XElement>();
		private bool m_closed;

		public XmppStream(string hostname, int port, string domain)
		{
			new Thread(() => read(hostname, port, domain)) { IsBackground = true }.Start();
		}

		private void read(string hostname, int port, string domain)
		{
			try
			{
				m_tcp.Connect(hostname, port);
				m_stream = m_tcp.GetStream();
				Send("<?xml version='1.0'?><stream:stream to='" + escape(domain) + "' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' version='1.0'>");
				XmlReader reader = XmlReader.Create(m_stream, new XmlReaderSettings { IgnoreWhitespace = true });
				reader.MoveToContent();
				while (reader.Read() && reader.NodeType == XmlNodeType.Element)
				{
					XElement stanza = readStanza(reader);
					lock (m_incoming)
					{
						m_incoming.Enqueue(stanza);
					}
				}
			}
			catch (Exception e)
			{
				if (!m_closed)
				{
					ChatLogger.Log("stream to " + hostname + ":" + port + " ended: " + e.Message);
				}
			}
			lock (m_incoming)
			{
				m_incoming.Enqueue(null);
			}
		}

		/// <summary>
		/// The stanza that starts at the reader's element, read up to its end and not past it (the
		/// next one may not have come yet).
		/// </summary>
		private static XElement readStanza(XmlReader reader)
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

		/// <summary>
		/// The stanzas that came since the last call, in order.
		/// </summary>
		public List<XElement> Receive()
		{
			lock (m_incoming)
			{
				List<XElement> stanzas = new List<XElement>(m_incoming);
				m_incoming.Clear();
				return stanzas;
			}
		}

		public void Send(XElement stanza)
		{
			Send(stanza.ToString(SaveOptions.DisableFormatting | SaveOptions.OmitDuplicateNamespaces));
		}

		public void Send(string xml)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(xml);
			try
			{
				lock (m_tcp)
				{
					m_stream.Write(bytes, 0, bytes.Length);
				}
			}
			catch (Exception e)
			{
				ChatLogger.Log("could not send: " + e.Message);
			}
		}

		public void Close()
		{
			m_closed = true;
			if (m_stream != null)
			{
				Send("</stream:stream>");
			}
			m_tcp.Close();
		}

		public static string escape(string text)
		{
			return System.Security.SecurityElement.Escape(text);
		}
	}
}
