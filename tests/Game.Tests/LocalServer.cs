/*
 * Runs HttpListener on a background task at a port from GameServer.Server.FreePort, trying the
 * start again when it fails. The loop logs each request's method, path, headers and body under a
 * lock before the handler runs, so a handler that never replies still leaves its request visible.
 * The handler must write and close the response itself, as Reply does. Requests hands out a copy,
 * so tests can read it while the loop keeps adding. Closing the listener in Dispose makes the
 * blocked GetContext throw, which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Net;

namespace Game.Tests
{
	// A server on 127.0.0.1 for the tests: each request is recorded, then answered by the handler.
	public sealed class LocalServer : IDisposable
	{
		public sealed class Request
		{
			public string Method;
			public string Path;
			public string Body;
			public NameValueCollection Headers;
		}

		HttpListener m_listener;
		readonly List<Request> m_requests = new List<Request>();
		public readonly string Url;

		public LocalServer(Action<HttpListenerContext> handler)
		{
			// On the 20th failed start the filter no longer matches, and the exception leaves the
			// constructor.
			for (int tries = 1; ; tries++)
			{
				m_listener = new HttpListener();
				Url = "http://127.0.0.1:" + GameServer.Server.FreePort() + "/";
				m_listener.Prefixes.Add(Url);
				try
				{
					m_listener.Start();
					break;
				}
				catch (HttpListenerException) when (tries < 20)
				{
				}
			}
			System.Threading.Tasks.Task.Run(() =>
			{
				while (m_listener.IsListening)
				{
					HttpListenerContext context;
					try
					{
						context = m_listener.GetContext();
					}
					catch (Exception)
					{
						return;
					}
					HttpListenerRequest r = context.Request;
					lock (m_requests)
					{
						m_requests.Add(new Request { Method = r.HttpMethod, Path = r.Url.AbsolutePath, Headers = r.Headers, Body = new StreamReader(r.InputStream).ReadToEnd() });
					}
					handler(context);
				}
			});
		}

		public List<Request> Requests
		{
			get
			{
				lock (m_requests)
				{
					return new List<Request>(m_requests);
				}
			}
		}

		public List<string> Paths
		{
			get { return Requests.ConvertAll(r => r.Path); }
		}

		public static void Reply(HttpListenerContext context, byte[] body, int status = 200)
		{
			context.Response.StatusCode = status;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		public static byte[] Gzip(byte[] data)
		{
			MemoryStream zipped = new MemoryStream();
			using (GZipStream gz = new GZipStream(zipped, CompressionMode.Compress, true))
			{
				gz.Write(data, 0, data.Length);
			}
			return zipped.ToArray();
		}

		public void Dispose()
		{
			m_listener.Close();
		}
	}
}
