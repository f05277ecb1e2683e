// Stand-in for the game's server: an HTTP server on 127.0.0.1 that serves, by GET, the data files of
// Resources/ where the client downloads them, and answers the client's RPC calls POSTed to "/"
// (Rpc). Anything else is answered 404.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace GameServer
{
	public sealed class Server : IDisposable
	{
		HttpListener m_listener;
		readonly string m_resources;
		readonly Rpc m_rpc;
		readonly Chat m_chat;

		public string Url { get; private set; }

		Server(string resourcesFolder, string playersFolder)
		{
			m_resources = resourcesFolder;
			Directory.CreateDirectory(playersFolder);
			Players players = new Players(playersFolder, Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "StartingPlayer.json"));
			object config = Json.Parse(File.ReadAllText(Path.Combine(resourcesFolder, "Configuration/config.json")));
			m_rpc = new Rpc(players, new Actions(players, (System.Collections.Generic.Dictionary<string, object>)config));
			m_chat = new Chat(players, m_rpc);
			m_rpc.ChatPort = m_chat.Port;
		}

		// Starts listening on 127.0.0.1 at the port (0: a free one). The players folder keeps each
		// player's state. A free port found by a probe can be taken before it is bound: then another is
		// probed.
		public static Server Start(string resourcesFolder, string playersFolder, int port)
		{
			Server server = new Server(resourcesFolder, playersFolder);
			for (int tries = 1; ; tries++)
			{
				server.m_listener = new HttpListener();
				server.Url = "http://127.0.0.1:" + (port == 0 ? FreePort() : port) + "/";
				server.m_listener.Prefixes.Add(server.Url);
				try
				{
					server.m_listener.Start();
					break;
				}
				catch (HttpListenerException) when (port == 0 && tries < 20)
				{
				}
			}
			Task.Run(server.Listen);
			return server;
		}

		public static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		async Task Listen()
		{
			while (m_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await m_listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Answer(context);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("GameServer: " + context.Request.Url + ": " + e.Message);
					context.Response.Abort();
				}
			}
		}

		void Answer(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath;
			byte[] body = null;
			string type = "application/json";
			if (context.Request.HttpMethod == "GET")
			{
				Match m;
				if (path == "/macro/manifest.json")
				{
					body = Read("Configuration/manifest.json");
				}
				else if ((m = Regex.Match(path, @"^/macro/strings\.[^/]*\.([a-z]+)\.json$")).Success)
				{
					body = Read("Strings/" + m.Groups[1].Value + ".json");
				}
				else if (Regex.IsMatch(path, @"^/macro/config\.[^/]*\.json\.gz$"))
				{
					body = Gzip(Read("Configuration/config.json"));
					type = "application/gzip";
				}
				else if (Regex.IsMatch(path, @"^/macro/assets/[^/]+/[^/]+\.unity3d$"))
				{
					// An asset bundle: its art is not in the repository, so a blank one (the client's
					// stand-in makes its assets placeholders).
					body = new byte[0];
					type = "application/octet-stream";
				}
			}
			else if (context.Request.HttpMethod == "POST" && path == "/")
			{
				byte[] request;
				using (MemoryStream input = new MemoryStream())
				{
					context.Request.InputStream.CopyTo(input);
					request = input.ToArray();
				}
				string signature;
				string reply;
				lock (m_rpc)
				{
					reply = m_rpc.Answer(request, context.Request.Headers["Content-Encoding"] == "gzip", context.Request.Headers["X-CYTATEC"], out signature);
				}
				context.Response.AddHeader("X-CYTATEC", signature);
				body = System.Text.Encoding.UTF8.GetBytes(reply);
			}
			if (body == null)
			{
				context.Response.StatusCode = 404;
				body = new byte[0];
			}
			context.Response.ContentType = type;
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		// A file of the Resources folder; null when it is not there.
		byte[] Read(string name)
		{
			string file = Path.Combine(m_resources, name);
			return File.Exists(file) ? File.ReadAllBytes(file) : null;
		}

		static byte[] Gzip(byte[] data)
		{
			if (data == null)
			{
				return null;
			}
			using (MemoryStream output = new MemoryStream())
			{
				using (GZipStream zip = new GZipStream(output, CompressionLevel.Optimal))
				{
					zip.Write(data, 0, data.Length);
				}
				return output.ToArray();
			}
		}

		public void Dispose()
		{
			m_listener.Close();
			m_chat.Dispose();
		}
	}
}
