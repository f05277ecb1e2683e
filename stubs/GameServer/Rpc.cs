// Stand-in for the game's server: the RPC part, as net/CYTATEC.cs speaks it. A request is
// {"s":token,"b":[{"c":"controller/action","a":{...},"q":seq}]} (the client gzips it above its
// threshold), signed in X-CYTATEC with md5(token + text + salt); the answer holds one {"r":result}
// or {"e":code} per call, signed the same way with the request's token. user/create and
// user/authenticate need no session; every other call needs the player's latest session and the
// next sequence number. A call answered with an error is not counted, and the calls after it in
// the batch are spoiled (the client sends them again).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace GameServer
{
	public sealed class Rpc
	{
		const string CHECKSUM_SALT = "CHECKSUM_SALT_PLACEHOLDER";
		const int SESSION_TTL = 600;

		// the error codes that CYTATEC knows
		public const int ERROR_MALFORMED_REQUEST = 1;
		public const int ERROR_INVALID_SESSION = 2;
		public const int ERROR_BATCH_SPOILED = 4;
		public const int ERROR_OUT_OF_SEQUENCE = 5;
		public const int ERROR_CHECKSUM_FAILED = 6;
		public const int ERROR_OLD_SESSION = 9;

		// the user service's answers to bad credentials, which CYTATEC.init clears them on
		public const int ERROR_UNKNOWN_USER = 209;
		public const int ERROR_WRONG_PASSWORD = 212;

		sealed class Session
		{
			public int Uid;
			public int Seq;
		}

		readonly Players m_players;
		readonly Actions m_actions;
		readonly Dictionary<string, Session> m_sessions = new Dictionary<string, Session>();
		readonly Dictionary<int, string> m_latest = new Dictionary<int, string>();

		// the port of the chat stand-in, which the session names
		public int ChatPort;

		public Rpc(Players players, Actions actions)
		{
			m_players = players;
			m_actions = actions;
		}

		// The answer to a POSTed body and, in signature, its X-CYTATEC header.
		public string Answer(byte[] body, bool gzipped, string signature, out string replySignature)
		{
			if (gzipped)
			{
				using (MemoryStream output = new MemoryStream())
				{
					using (GZipStream zip = new GZipStream(new MemoryStream(body), CompressionMode.Decompress))
					{
						zip.CopyTo(output);
					}
					body = output.ToArray();
				}
			}
			string text = Encoding.UTF8.GetString(body);
			Dictionary<string, object> payload = Json.Parse(text) as Dictionary<string, object>;
			List<object> batch = payload != null && payload.ContainsKey("b") ? payload["b"] as List<object> : null;
			if (batch == null)
			{
				string malformed = Json.Write(Error(ERROR_MALFORMED_REQUEST));
				replySignature = Sign(null, malformed);
				return malformed;
			}

			string token = payload.ContainsKey("s") ? payload["s"] as string : null;
			bool signed = signature == Sign(token, text);
			List<object> answers = new List<object>();
			bool spoiled = false;
			foreach (object entry in batch)
			{
				Dictionary<string, object> answer;
				if (!signed)
				{
					answer = Error(ERROR_CHECKSUM_FAILED);
				}
				else if (spoiled)
				{
					answer = Error(ERROR_BATCH_SPOILED);
				}
				else
				{
					answer = Call(token, (Dictionary<string, object>)entry);
				}
				if (answer.ContainsKey("e"))
				{
					spoiled = true;
				}
				answers.Add(answer);
			}
			string reply = Json.Write(answers);
			replySignature = Sign(token, reply);
			return reply;
		}

		Dictionary<string, object> Call(string token, Dictionary<string, object> entry)
		{
			string call = entry["c"].ToString();
			Dictionary<string, object> args = entry.ContainsKey("a") ? (Dictionary<string, object>)entry["a"] : new Dictionary<string, object>();
			try
			{
				if (call == "user/create")
				{
					Dictionary<string, object> created = m_players.Create(args["password"].ToString());
					return Result(new Dictionary<string, object> { { "id", created["id"] }, { "name", created["name"] } });
				}
				if (call == "user/authenticate")
				{
					return Result(Authenticate(Convert.ToInt32(args["id"]), args["password"] as string));
				}

				Session session;
				if (token == null || !m_sessions.TryGetValue(token, out session))
				{
					return Error(ERROR_INVALID_SESSION);
				}
				if (m_latest[session.Uid] != token)
				{
					return Error(ERROR_OLD_SESSION);
				}
				int seq = Convert.ToInt32(entry["q"]);
				if (seq != session.Seq + 1)
				{
					return Error(ERROR_OUT_OF_SEQUENCE);
				}

				object result;
				if (call == "session/refresh")
				{
					result = new Dictionary<string, object> { { "ttl", SESSION_TTL } };
				}
				else
				{
					Dictionary<string, object> player = m_players.Load(session.Uid);
					result = m_actions.Run(call, player, args);
					m_players.Save(player);
				}
				session.Seq = seq;
				return Result(result);
			}
			catch (Actions.Refused refused)
			{
				return Error(refused.Code);
			}
			catch (Exception e) when (e is KeyNotFoundException || e is InvalidCastException || e is FormatException || e is NullReferenceException)
			{
				Console.Error.WriteLine("GameServer: " + call + ": " + e.Message);
				return Error(ERROR_MALFORMED_REQUEST);
			}
		}

		// A new session for the player, as CYTATEC.createSession reads it; the player's earlier
		// session becomes old.
		Dictionary<string, object> Authenticate(int uid, string password)
		{
			Dictionary<string, object> player = m_players.Load(uid);
			if (player == null)
			{
				throw new Actions.Refused(ERROR_UNKNOWN_USER);
			}
			if (player["password"] as string != password)
			{
				throw new Actions.Refused(ERROR_WRONG_PASSWORD);
			}
			string token = Guid.NewGuid().ToString("N");
			// createSession starts the client's sequence at 1
			m_sessions[token] = new Session { Uid = uid, Seq = 1 };
			m_latest[uid] = token;

			Dictionary<string, object> session = new Dictionary<string, object>
			{
				{ "id", player["id"] },
				{ "name", player["name"] },
				{ "token", token },
				{ "ttl", SESSION_TTL },
				{ "date_created", player["date_created"] },
				{ "date_modified", player["date_modified"] },
				// the session's start, as InitCYTATEC reads it: the server's clock and whether the
				// player ever paid in the store
				{ "time", Players.Now() },
				{ "payer", player.ContainsKey("payer") },
				// the chat's server, where the player signs in with the id and this token
				{ "xmppdomain", Chat.DOMAIN },
				{ "xmpphostname", "127.0.0.1" },
				{ "xmppport", ChatPort },
				// the server's settings: power cells are on unless the setting GAME_POWER_CELLS is 0
				{ "POWER_CELLS", Environment.GetEnvironmentVariable("GAME_POWER_CELLS") != "0" },
			};
			foreach (string link in new[] { "gcid", "gpgs_id" })
			{
				if (player.ContainsKey(link))
				{
					session[link] = player[link];
				}
			}
			// a Play Games account that another player holds, met when this player linked it
			if (player.ContainsKey("gpgs_prompt"))
			{
				Dictionary<string, object> prompt = (Dictionary<string, object>)player["gpgs_prompt"];
				session["gpgs_prompt_id"] = prompt["id"].ToString();
				session["gpgs_prompt_name"] = prompt["name"];
			}
			// the server's settings: the rating prompt is on
			session["ENABLE_RATE_GAME"] = true;
			// a player with no platform account linked is not registered yet
			if (!session.ContainsKey("gcid") && !session.ContainsKey("gpgs_id"))
			{
				session["new"] = true;
			}
			return session;
		}

		// The player of a game session (the latest one of that player), 0 for none.
		public int SessionUser(string token)
		{
			Session session;
			string latest;
			return token != null && m_sessions.TryGetValue(token, out session) && m_latest.TryGetValue(session.Uid, out latest) && latest == token ? session.Uid : 0;
		}

		static Dictionary<string, object> Result(object result)
		{
			return new Dictionary<string, object> { { "r", result } };
		}

		static Dictionary<string, object> Error(int code)
		{
			return new Dictionary<string, object> { { "e", code } };
		}

		// As CYTATEC.hash: md5 of token + text + salt, in lowercase hex.
		static string Sign(string token, string text)
		{
			byte[] bytes = MD5.HashData(Encoding.UTF8.GetBytes(token + text + CHECKSUM_SALT));
			return Convert.ToHexString(bytes).ToLowerInvariant();
		}
	}
}
