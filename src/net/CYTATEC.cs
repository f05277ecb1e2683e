/*
 * Batches queued RPC calls into one JSON POST, signs it with an MD5 checksum header, gzips large
 * bodies, and hands each element of the JSON array reply back to its promise in send order. New
 * calls wait in m_queue. They move to m_active while a single HttpClient is in flight, and go to
 * m_retry after a failure; flush drops the finished client and re-enters call to send what is
 * left. On startup init creates or authenticates a device account and then keeps the session alive
 * with timed refreshes. Fatal server or transport errors disable the client for good through
 * handleError.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.IO;

using MiniJSON;

using UnityEngine;

using ICSharpCode.SharpZipLib.GZip;

using rendering;
using net.rpc;

namespace net
{
	public class CYTATEC
	{
		/// <summary>
		/// Payloads whose UTF-8 encoding exceeds this many bytes are gzipped before sending: a
		/// 500-byte body goes plain, a 501-byte body is compressed.
		/// </summary>
		private const int		COMPRESSION_THRESHOLD_BYTES	= 500;
		/// <summary>
		/// Delay passed to ProcessManager before unpausing after a retryable failure; it also
		/// divides the session ttl, so a ttl of 600 gives a refresh delay of 200 in the same units.
		/// </summary>
		private const int		RETRY_INTERVAL				= 3;
		/// <summary>
		/// Appended after the session token and the text when computing hash, so a response
		/// checksum only matches if the server appends the same value.
		/// </summary>
		private const string	CHECKSUM_SALT				= "CHECKSUM_SALT_PLACEHOLDER";
		/// <summary>
		/// Keys of a per-call reply object: a lone "r" carries the result and a lone "e" carries an
		/// error code (see handleResponse).
		/// </summary>
		private const string	RESPONSE_TYPE_STANDARD		= "r";
		private const string	RESPONSE_TYPE_ERROR			= "e";

		// environments

		public const int	ENV_DEVELOPMENT				= 1;
		public const int	ENV_STAGING					= 2;
		public const int	ENV_PRODUCTION				= 3;

		// user.prefab

		public const string	PREF_USER_ID				= "uid";
		public const string	PREF_USER_NAME				= "name";
		public const string	PREF_PASSWORD				= "password";
		public const string	PREF_USER_REGISTERED		= "registered";

		// known errors

		public const int	ERROR_MALFORMED_REQUEST		= 1;
		public const int	ERROR_INVALID_SESSION		= 2;
		public const int	ERROR_UPGRADE_REQUIRED		= 3;
		public const int	ERROR_BATCH_SPOILED			= 4;
		public const int	ERROR_OUT_OF_SEQUENCE		= 5;
		public const int	ERROR_CHECKSUM_FAILED		= 6;
		public const int	ERROR_MAINTENANCE_MODE		= 7;
		public const int	ERROR_USER_BANNED			= 8;
		public const int	ERROR_OLD_SESSION			= 9;

		// local error states

		public const int	ERROR_TRANSPORT_FAILURE		= 100;
		public const int	ERROR_EMPTY_RESPONSE		= 101;
		public const int	ERROR_INVALID_RESPONSE		= 102;
		public const int	ERROR_NO_INTERNET_ACCESS	= 103;
		public const int	ERROR_UNHANDLED_FAILURE		= 104;

		// events

		public delegate void OnData(Dictionary<string, object> data);
		public delegate void OnError(string message);
		public OnData OnInitSuccess;
		public OnError OnInitFailure;


		/// <summary>
		/// When true, a transport failure requeues every active call whatever its remaining
		/// attempts, and the network-loss layer is switched between connected and not connected.
		/// </summary>
		public bool USE_NEW_RETRY = false;

		/// <summary>
		/// Cleared by every fatal branch of handleError; once false, call returns promises that are
		/// never sent or resolved, and only a new instance after reset starts enabled again.
		/// </summary>
		private bool			m_enabled			= true;
		/// <summary>
		/// A non-empty token means logged in; it is also sent as "s" in each batch and prefixed to
		/// every checksum input.
		/// </summary>
		private string			m_sessionToken		= null;
		private int				m_sessionTTL		= 0;
		private int				m_uid				= 0;
		private long			m_userCreated		= 0;
		private long			m_userModified		= 0;
		private bool			m_vipState			= false;

		private string m_gameCenterId      = null;
		private string m_gPlayId           = null;

		/// <summary>
		/// Stamped as "q" on each batched call. It is incremented per call sent and decremented for
		/// every call that fails or is requeued, so a resend reuses the same numbers: three calls
		/// sent as 5, 6, 7 that fail roll m_seq back to 4 and go out again as 5, 6, 7.
		/// </summary>
		private int				m_seq				= 0;
		private int				m_environment		= 0;

		/// <summary>
		/// Lets a false authenticate result clear credentials and rerun init only once; a second
		/// false is reported as a crash.
		/// </summary>
		private bool			m_attemptedPrefsClear = false;

		/// <summary>
		/// Set during the retry delay after a transport failure; while it is set, call only queues
		/// new requests.
		/// </summary>
		private bool			m_paused;
		/// <summary>
		/// Non-null while a batch is pending; call builds a new batch only when this is null, and
		/// flush resets it.
		/// </summary>
		private HttpClient		m_http;

		/// <summary>
		/// m_active holds sent promises in send order so replies are matched by position; m_queue
		/// holds newly submitted calls; m_retry holds calls to resend, which call puts ahead of
		/// newer ones.
		/// </summary>
		private Queue<ResponsePromise> m_active	= new Queue<ResponsePromise>();
		private Queue<ResponsePromise> m_queue	= new Queue<ResponsePromise>();
		private Queue<ResponsePromise> m_retry	= new Queue<ResponsePromise>();

		private static CYTATEC			s_instance;
		/// <summary>
		/// Created lazily together with the singleton and used by hash.
		/// </summary>
		private static MD5				s_md5 = null;

		public static CYTATEC instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new CYTATEC();
					s_md5 = new MD5CryptoServiceProvider();
				}
				return s_instance;
			}
		}

		/// <summary>
		/// Drops the singleton, so the next access to instance starts with empty queues and the
		/// client enabled.
		/// </summary>
		public static void reset()
		{
			utils.SessionTracker.reset();
			s_instance = null;
		}

		/// <summary>
		/// The user accessors below return 0, null or false until a session token exists, even if
		/// the fields were set earlier.
		/// </summary>
		public int getUserId()
		{
			if (isLoggedIn())
			{
				return m_uid;
			}
			return 0;
		}

		public string getUserName()
		{
			if (isLoggedIn())
			{
				return PlayerPrefs.GetString(PREF_USER_NAME);
			}
			return null;
		}

		public long getUserCreationTimestamp()
		{
			if (isLoggedIn())
			{
				return m_userCreated;
			}
			return 0;
		}

		public bool getVIPState()
		{
			if (isLoggedIn())
			{
				return m_vipState;
			}
			return false;
		}

		public long getUserModificationTimestamp()
		{
			if (isLoggedIn())
			{
				return m_userModified;
			}
			return 0;
		}


		/// <summary>
		/// The platform ids come from the session response or from the platform managers when an
		/// account is linked; unlike the accessors above, they are not gated on login.
		/// </summary>
		public string getGameCenterId()
		{
			return m_gameCenterId;
		}

		public void gameCenterLinked()
		{
			m_gameCenterId = Platform.GameCenterManager.id;
		}
		public string getPlayGameServicesId()
		{
			return m_gPlayId;
		}
		public void gPlayGameServicesLinked()
		{
			m_gPlayId = Platform.PlayGameServicesManager.id;
		}

		public bool isLoggedIn()
		{
			return !string.IsNullOrEmpty(m_sessionToken);
		}

		public string getSessionToken()
		{
			return m_sessionToken;
		}

		/// <summary>
		/// True only when the stored flag is exactly 1; createSession sets it for existing accounts
		/// and deletes it when the server marks the user new.
		/// </summary>
		public bool isUserRegistered()
		{
			return PlayerPrefs.HasKey(PREF_USER_REGISTERED) && PlayerPrefs.GetInt(PREF_USER_REGISTERED) == 1;
		}

		public int getEnvironment()
		{
			if (isLoggedIn())
			{
				return m_environment;
			}
			return 0;
		}

		/// <summary>
		/// Queues a call and, unless the client is disabled or paused, sends every pending call in
		/// one batch when no request is in flight. A null controller only triggers sending, which
		/// is how flush resumes. When the client is disabled the promise is returned without being
		/// queued, so it never resolves.
		/// </summary>
		public ResponsePromise call(string controller, string action, Dictionary<string, object> args = null)
		{
			ResponsePromise promise = new ResponsePromise(controller, action, args);
			if (!m_enabled)
			{
				return promise;
			}
			if (controller != null)
			{
				m_queue.Enqueue(promise);
			}

			if (m_paused)
			{
				return promise;
			}

			// Appends the new calls behind the retry queue and swaps it in, so retried calls go
			// first in their original order: retry [A] with queue [B] becomes queue [A, B].
			while (m_queue.Count > 0)
			{
				m_retry.Enqueue(m_queue.Dequeue());
			}
			m_queue = m_retry;
			m_retry = new Queue<ResponsePromise>();

			// If a request is already pending, the calls stay in m_queue until flush runs after
			// its reply.
			if (m_http == null && m_queue.Count > 0)
			{
				Dictionary<string, object> payload = new Dictionary<string, object>();
				if (m_sessionToken != null)
				{
					payload["s"] = m_sessionToken;
				}

				List<Dictionary<string, object>> stack = new List<Dictionary<string, object>>();
				while (m_queue.Count > 0)
				{
					ResponsePromise current_promise = m_queue.Dequeue();

					// Each entry has "c" as controller/action, "a" only when args are non-empty,
					// and "q" as the sequence number.
					Dictionary<string, object> part = new Dictionary<string, object>() { { "c", current_promise.controller + "/" + current_promise.action } };
					if (current_promise.args != null && current_promise.args.Count > 0)
					{
						part["a"] = current_promise.args;
					}

					part["q"] = ++m_seq;

					// Either branch leaves the promise holding the number just assigned, whether
					// it is new or a resend.
					if ( current_promise.seq <= 0 )
					{
						current_promise.seq = m_seq;
					}
					else if (current_promise.seq != m_seq)
					{
						current_promise.seq = m_seq;
					}

					stack.Add(part);
					// This order must match the server's reply order, because call_success pairs
					// responses with m_active by position.
					m_active.Enqueue(current_promise);
				}

				payload["b"] = stack;

				// The request is only sent from HttpClient.Start, which Unity runs later, so the
				// headers, body and handlers set below in this same call still take effect.
				m_http = HttpClient.create("https://rpc-game.example/");

				string payloadText = Json.Serialize(payload);
				// The checksum covers the uncompressed JSON text, keyed with the current session
				// token.
				m_http.addHeader("X-CYTATEC", hash(payloadText));

				
				byte[] uncompressedData = Encoding.UTF8.GetBytes(payloadText);
				if ( uncompressedData.Length > COMPRESSION_THRESHOLD_BYTES )
				{
					using ( MemoryStream out_stream = new MemoryStream() )
					{
						// The gzip stream is disposed before ToArray so all compressed data and
						// the trailer have been written.
						using ( GZipOutputStream zip_stream = new GZipOutputStream(out_stream) )
						{
							zip_stream.Write( uncompressedData, 0, uncompressedData.Length );
						}
						m_http.postData = out_stream.ToArray();
						m_http.addHeader("Content-Encoding","gzip");
					}
				}
				else
				{
					m_http.postData = uncompressedData;
				}

				m_http.OnSuccess += call_success;
				m_http.OnFailure += call_failure;
			}

			return promise;
		}

		/// <summary>
		/// Handles a completed HTTP reply. A JSON array is verified and dispatched entry by entry,
		/// and a maintenance-mode object disables the client. Anything else sends the active calls
		/// back for retry or raises a fatal error. It ends with flush unless it returned early on a
		/// fatal error.
		/// </summary>
		private void call_success(string data, Dictionary<string, string> headers)
		{
			if ( USE_NEW_RETRY )
			{
				Engine.NetworkLossLayer.SetState(Engine.NetworkLossLayer.State.Connected);
			}

			if (data != null && data.Trim().Length > 0)
			{
				bool resolved = false;

				string dataString = data.Trim();
				object message = Json.Deserialize(dataString);
				if (message != null && message is List<object>)
				{
					// The checksum is only verified once logged in; it runs hash over the trimmed
					// body with the same token and salt.
					if (!string.IsNullOrEmpty(m_sessionToken) && headers["X-CYTATEC"] != hash(dataString))
					{
						handleError(CYTATEC.ERROR_CHECKSUM_FAILED);
						return;
					}

					List<object> responses = message as List<object>;
					// Dispatching stops as soon as a handler disables the client, and the
					// remaining active and queued calls are then dropped.
					while (responses.Count > 0 && m_enabled)
					{
						handleResponse(responses[0] as Dictionary<string, object>, m_active.Dequeue());
						responses.RemoveAt(0);
					}
					if (!m_enabled)
					{
						m_active.Clear();
						m_queue.Clear();
					}
					resolved = true;
				}
				else if (message != null && message is Dictionary<string, object>)
				{
					Dictionary<string, object> data_obj = message as Dictionary<string, object>;
					// A single-object reply only counts as the maintenance error; any other object
					// falls through to the unresolved handling below.
					if (data_obj.ContainsKey("e") && int.Parse(data_obj["e"].ToString()) == ERROR_MAINTENANCE_MODE)
					{
						handleError(ERROR_MAINTENANCE_MODE);
						return;
					}
				}

				if (!resolved)
				{
					// Each unresolved call rolls back its sequence number and is requeued while it
					// has attempts left; the first one without attempts raises a fatal error and
					// returns, leaving later calls in m_active.
					while (m_active.Count > 0)
					{
						ResponsePromise promise = m_active.Dequeue();
						--m_seq;
						if (promise.retry)
						{
							m_retry.Enqueue(promise);
						}
						else
						{
							handleError( ERROR_INVALID_RESPONSE );
							return;
						}
					}
				}
			}
			else
			{
				// An empty body gets the same retry-or-fail handling as an unparseable reply.
				while (m_active.Count > 0)
				{
					ResponsePromise promise = m_active.Dequeue();
					--m_seq;
					if ( promise.retry )
					{
						m_retry.Enqueue(promise);
					}
					else
					{
						handleError( ERROR_EMPTY_RESPONSE);
						return;
					}
				}
			}

			flush();
		}

		/// <summary>
		/// Rolls back and requeues every active call that still has attempts left, or all of them
		/// with USE_NEW_RETRY. The first call out of attempts ends with a no-internet or transport
		/// error. If anything was requeued, the client pauses and schedules unpause after
		/// RETRY_INTERVAL.
		/// </summary>
		private void call_failure(string data, Dictionary<string, string> headers)
		{
			bool canRetry = false;
			while (m_active.Count > 0)
			{
				ResponsePromise promise = m_active.Dequeue();
				--m_seq;

				// promise.retry uses up an attempt each time it is read; with USE_NEW_RETRY true
				// the short-circuit skips that read.
				if ( USE_NEW_RETRY || promise.retry )
				{
					canRetry = true;
					m_retry.Enqueue(promise);
				}
				else
				{
					if (data == HttpClient.ERROR_NO_INTERNET_ACCESS)
					{
						handleError(ERROR_NO_INTERNET_ACCESS);
					}
					else
					{
						handleError(ERROR_TRANSPORT_FAILURE);
					}
					return;
				}
			}

			// E.g. timeout/ failed response.
			if (canRetry)
			{
				m_paused = true;
				if ( USE_NEW_RETRY )
				{
					Engine.NetworkLossLayer.SetState(Engine.NetworkLossLayer.State.NotConnected);
				}

				Engine.ProcessManager.instance.addCallback(RETRY_INTERVAL, unpause);
			}
		}

		/// <summary>
		/// Logs in from stored credentials. Without a positive stored uid it creates an account
		/// using the device identifier as password and then runs init again; with one it
		/// authenticates and passes the result to createSession.
		/// </summary>
		public void init()
		{
			string password = null;
			int uid = 0;

			if (PlayerPrefs.HasKey(PREF_USER_ID))
			{
				int tmpUid = PlayerPrefs.GetInt(PREF_USER_ID);
				if (tmpUid > 0)
				{
					uid = tmpUid;
				}
			}
			if (PlayerPrefs.HasKey(PREF_PASSWORD))
			{
				string tmpPassword = PlayerPrefs.GetString(PREF_PASSWORD);
				if (!string.IsNullOrEmpty(tmpPassword))
				{
					password = tmpPassword;
				}
			}

			if (uid <= 0)
			{
				// Any stored password is ignored here; the device identifier is saved as the
				// password only if the returned id is positive.
				password = SystemInfo.deviceUniqueIdentifier;

				ResponsePromise promise = global::rpc.User.create(password);
				promise.onSuccess = delegate(object data)
				{
					// { 'id': '123456789', 'name': '...' }
					Dictionary<string, object> udata = (Dictionary<string, object>)data;
					m_uid = int.Parse(udata["id"].ToString());
					if (m_uid > 0)
					{
						PlayerPrefs.SetInt(PREF_USER_ID, m_uid);
						PlayerPrefs.SetString(PREF_USER_NAME, udata[PREF_USER_NAME].ToString());
						PlayerPrefs.SetString(PREF_PASSWORD, password);
						PlayerPrefs.Save();
					}
					init();
				};
			}
			else
			{
				ResponsePromise promise = global::rpc.User.authenticate(uid, password);
				promise.onSuccess = delegate(object data)
				{
					createSession(data);
				};
				promise.onFailure = delegate(int code)
				{
					// On these two codes the stored credentials are dropped and init restarts,
					// which then creates a fresh account; any other code reports failure.
					if (code == 209 || code == 212)
					{
						// cleanup in case we have invalid/ not legit uid/ password
						clearStoredCredentials();
						init();
					}
					else
					{
						OnInitFailure("auth failed");
					}
				};
			}
		}

		/// <summary>
		/// Applies an authenticate result. False triggers one credential reset and re-init. A
		/// dictionary with a token installs the session; if it also has an id, the profile is
		/// loaded, persisted and OnInitSuccess fires. Every tokened case schedules a refresh at a
		/// third of the ttl.
		/// </summary>
		private void createSession(object data)
		{
			if (data is bool && (bool)data == false)
			{
				if (!m_attemptedPrefsClear)
				{
					Debug.Log("[CYTATEC] response: false, clearing PlayerPrefs attempting second init");
					m_attemptedPrefsClear = true;
					clearStoredCredentials();
					init();
				}
				else
				{
					Logger.Crash("[CYTATEC] response: false");
				}
				return;
			}

			if (data != null && data is Dictionary<string, object>)
			{
				// { 'id': 123456789, 'token': 'session-token', 'ttl': 600, 'version': '0.5.0' }
				Dictionary<string, object> response = (Dictionary<string, object>)data;
				string token = response["token"].ToString();
				if (!string.IsNullOrEmpty(token))
				{
					// Captured before the token is set, so a missing id is only reported when this
					// was the first login.
					bool updateUserData = !isLoggedIn();
					m_sessionToken = token;
					m_sessionTTL = int.Parse(response["ttl"].ToString());
					if (response.ContainsKey("id"))
					{
						// The sequence restarts at 1, so the first call of the new session goes
						// out with q = 2.
						m_seq = 1;
						m_uid = int.Parse(response["id"].ToString());
						m_userCreated = long.Parse(response["date_created"].ToString());
						m_userModified = long.Parse(response["date_modified"].ToString());
						if (response.ContainsKey("vip"))
						{
							m_vipState = bool.Parse(response["vip"].ToString());
						}
						if (response.ContainsKey("env"))
						{
							m_environment = int.Parse(response["env"].ToString());
						}
						else
						{
							// to be safe default to production environment
							m_environment = ENV_PRODUCTION;
						}

						if (response.ContainsKey("gcid"))
						{
							m_gameCenterId = response["gcid"].ToString();
						}
						if (response.ContainsKey("gpgs_id"))
						{
							m_gPlayId = response["gpgs_id"].ToString();
						}

						// Only the presence of "new" matters; its value is not read.
						if (response.ContainsKey("new"))
						{
							PlayerPrefs.DeleteKey(PREF_USER_REGISTERED);
						}
						else
						{
							PlayerPrefs.SetInt(PREF_USER_REGISTERED, 1);
						}

						PlayerPrefs.SetInt(PREF_USER_ID, m_uid);
						PlayerPrefs.SetString(PREF_USER_NAME, response[PREF_USER_NAME].ToString());
						PlayerPrefs.Save();

						onComplete(response); // success!
					}
					else if (updateUserData)
					{
						Logger.Crash("[CYTATEC] response has no user id");
					}

					// With a ttl of 600 the refresh is scheduled after 200; integer division makes
					// any ttl below 3 give 0.
					Engine.ProcessManager.instance.addCallback(m_sessionTTL / RETRY_INTERVAL, refreshSession);
				}
				else
				{
					Logger.Crash("[CYTATEC] response has no session token");
				}
			}
		}

		private void onComplete(Dictionary<string, object> sessionStartPayload)
		{
			if ( OnInitSuccess != null )
			{
				OnInitSuccess(sessionStartPayload);
			}
		}

		/// <summary>
		/// A null argument sends Session.refresh with this method as its success handler. A
		/// dictionary reply stores the new ttl and schedules the next round at ttl /
		/// RETRY_INTERVAL.
		/// </summary>
		private void refreshSession(object data)
		{
			if (data == null)
			{
				Session.refresh().onSuccess = refreshSession;
				return;
			}

			if (data is Dictionary<string, object>)
			{
				m_sessionTTL = int.Parse((data as Dictionary<string, object>)["ttl"].ToString());
				Engine.ProcessManager.instance.addCallback(m_sessionTTL / RETRY_INTERVAL, refreshSession);
			}
		}

		/// <summary>
		/// Does nothing unless still paused, then clears the pause and resends the requeued calls.
		/// </summary>
		private void unpause(object data)
		{
			if (m_paused)
			{
				m_paused = false;
				flush();
			}
		}

		/// <summary>
		/// Releases the finished client reference so call may build a new batch, then resends only
		/// if retried or queued calls remain.
		/// </summary>
		private void flush()
		{
			m_http = null;
			if (m_retry.Count + m_queue.Count > 0)
			{
				call(null, null);
			}
		}

		/// <summary>
		/// Resolves one promise from its reply entry. A lone "e" rolls back the sequence; the code
		/// is either fatal in handleError or goes to retry or the promise's onFailure. A lone "r"
		/// passes the value to onResponse. Any other shape is retried or fatal.
		/// </summary>
		private void handleResponse(Dictionary<string, object> response, ResponsePromise promise)
		{
			if (response.Count == 1 && response.ContainsKey(RESPONSE_TYPE_ERROR))
			{
				--m_seq;

				int errorCode = int.Parse(response[RESPONSE_TYPE_ERROR].ToString());

				if (handleError(errorCode))
				{
					return;
				}

				// Reading retry here uses up one attempt.
				if (promise.retry)
				{
					m_retry.Enqueue(promise);
				}
				else
				{
					if (promise.onFailure != null)
					{
						promise.onFailure(errorCode);
					}
					else
					{
						handleError(ERROR_UNHANDLED_FAILURE);
					}
				}
			}
			else if (response.Count == 1 && response.ContainsKey(RESPONSE_TYPE_STANDARD))
			{
				promise.onResponse(response[RESPONSE_TYPE_STANDARD]);
			}
			else
			{
				// malformed response
				--m_seq;
				if ( promise.retry )
				{
					m_retry.Enqueue(promise);
				}
				else
				{
					handleError( ERROR_INVALID_RESPONSE );
					return;
				}
			}
		}

		/// returns true if handled locally
		public bool handleError(int errorCode)
		{
			switch (errorCode)
			{
				case ERROR_INVALID_SESSION:
					m_enabled = false;
					FullScreenFade.FadeOutInfinite( UI.Fatals.InvalidSession, .33f, UnityEngine.Color.black );
					return true;
				case ERROR_OLD_SESSION:
					m_enabled = false;
					UI.Fatals.OldSession();
					return true;
				case ERROR_UPGRADE_REQUIRED:
					m_enabled = false;
					UI.Fatals.UpgradeRequired();
					return true;
				case ERROR_NO_INTERNET_ACCESS:
					m_enabled = false;
					UI.Fatals.NoNetworkAccess();
					return true;
				case ERROR_MAINTENANCE_MODE:
					m_enabled = false;
					UI.Fatals.MaintenanceMode();
					return true;
				case ERROR_USER_BANNED:
					m_enabled = false;
					UI.Fatals.UserBanned();
					return true;
				case ERROR_OUT_OF_SEQUENCE:
					m_enabled = false;
					UI.Fatals.OutOfSequence();
					return true;
				case ERROR_CHECKSUM_FAILED:
				case ERROR_TRANSPORT_FAILURE:
				case ERROR_EMPTY_RESPONSE:
				case ERROR_INVALID_RESPONSE:
				case ERROR_UNHANDLED_FAILURE:
					m_enabled = false;
					UI.Fatals.ClientDisabled();
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Returns the 32-character lowercase hex MD5 of token, input and salt concatenated in that
		/// order.
		/// </summary>
		private string hash(string input)
		{
			byte[] bytes = s_md5.ComputeHash(Encoding.UTF8.GetBytes(m_sessionToken + input + CHECKSUM_SALT));
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < bytes.Length; ++i)
			{
				sb.Append(bytes[i].ToString("x2"));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Also removes the platform id keys; the registered flag is kept.
		/// </summary>
		public void clearStoredCredentials()
		{
			PlayerPrefs.DeleteKey(CYTATEC.PREF_USER_ID);
			PlayerPrefs.DeleteKey(CYTATEC.PREF_USER_NAME);
			PlayerPrefs.DeleteKey(CYTATEC.PREF_PASSWORD);

			PlayerPrefs.DeleteKey("gc_id");
			PlayerPrefs.DeleteKey("gpgs_id");

			PlayerPrefs.Save();
		}
	}
}
