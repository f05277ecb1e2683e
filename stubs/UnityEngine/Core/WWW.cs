// Stand-in for the Unity engine: WWW and WWWForm, as real HTTP requests. The setting GAME_URL_MAP
// ("prefix=replacement;...") points the code's placeholder server addresses at this machine.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			m_fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		internal HttpContent Content()
		{
			return new FormUrlEncodedContent(m_fields);
		}

		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
		}

		public byte[] data
		{
			get { return Content().ReadAsByteArrayAsync().Result; }
		}
	}

	public sealed class WWW : IDisposable
	{
		static readonly System.Net.Http.HttpClient s_http = new System.Net.Http.HttpClient(new HttpClientHandler { AutomaticDecompression = System.Net.DecompressionMethods.None })
		{
			Timeout = TimeSpan.FromSeconds(100)
		};

		readonly string m_url;
		readonly Task m_task;
		volatile bool m_done;
		string m_error;
		byte[] m_bytes = new byte[0];
		Dictionary<string, string> m_headers = new Dictionary<string, string>();

		public WWW(string url) : this(url, HttpMethod.Get, null, null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, HttpMethod.Post, form.Content(), null)
		{
		}

		public WWW(string url, byte[] postData) : this(url, HttpMethod.Post, new ByteArrayContent(postData), null)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData == null ? HttpMethod.Get : HttpMethod.Post, postData == null ? null : new ByteArrayContent(postData), headers)
		{
		}

		WWW(string url, HttpMethod method, HttpContent content, Dictionary<string, string> headers)
		{
			m_url = url;
			HttpRequestMessage request = new HttpRequestMessage(method, MapUrl(url));
			request.Content = content;
			if (headers != null)
			{
				foreach (KeyValuePair<string, string> h in headers)
				{
					if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && content != null)
					{
						content.Headers.Remove(h.Key);
						content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				}
			}
			m_task = Send(request);
			EngineHost.s_inFlight.Add(m_task);
		}

		async Task Send(HttpRequestMessage request)
		{
			try
			{
				using (HttpResponseMessage response = await s_http.SendAsync(request).ConfigureAwait(false))
				{
					Dictionary<string, string> headers = new Dictionary<string, string>();
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
					{
						headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					}
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers)
					{
						headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					}
					headers["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
					m_bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					m_headers = headers;
					if (!response.IsSuccessStatusCode)
					{
						m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				m_error = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			m_done = true;
		}

		// Rewrites the start of an address by the GAME_URL_MAP setting.
		public static string MapUrl(string url)
		{
			string map = Environment.GetEnvironmentVariable("GAME_URL_MAP");
			if (!string.IsNullOrEmpty(map))
			{
				foreach (string pair in map.Split(';'))
				{
					int eq = pair.IndexOf('=');
					if (eq > 0 && url.StartsWith(pair.Substring(0, eq), StringComparison.Ordinal))
					{
						return pair.Substring(eq + 1) + url.Substring(eq);
					}
				}
			}
			return url;
		}

		public string url
		{
			get { return m_url; }
		}

		public bool isDone
		{
			get { return m_done; }
		}

		public float progress
		{
			// Progress here jumps from 0 straight to 1 on completion, whereas Unity reports
			// fractional values while the download runs.
			get { return m_done ? 1f : 0f; }
		}

		public string error
		{
			get { return m_done ? m_error : null; }
		}

		public byte[] bytes
		{
			get { return m_bytes; }
		}

		public string text
		{
			get { return System.Text.Encoding.UTF8.GetString(m_bytes); }
		}

		public Dictionary<string, string> responseHeaders
		{
			get { return m_headers; }
		}

		// The downloaded image (see Texture2D.LoadImage); data that is no image gives a blank texture.
		public Texture2D texture
		{
			get
			{
				Texture2D image = new Texture2D(2, 2);
				image.LoadImage(m_bytes);
				return image;
			}
		}

		// The downloaded bytes as a bundle: a blank placeholder (see AssetBundle).
		public AssetBundle assetBundle
		{
			get { return m_done && m_error == null ? new AssetBundle { name = m_url } : null; }
		}

		/// <summary>
		/// This stub does nothing, whereas Unity's Dispose releases the request and stops a
		/// download that is still running.
		/// </summary>
		public void Dispose()
		{
		}

		public static string EscapeURL(string s)
		{
			// This stub turns a space into %20, whereas Unity's EscapeURL writes it as +.
			return Uri.EscapeDataString(s);
		}
	}
}
