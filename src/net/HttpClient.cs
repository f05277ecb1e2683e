using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using ICSharpCode.SharpZipLib.GZip;

namespace net
{
	public class HttpClient : MonoBehaviour
	{
		public const string ERROR_NO_INTERNET_ACCESS = "no internet access available!";

		public delegate void OnData(string data, Dictionary<string, string> headers);
		public delegate void OnError(string message, Dictionary<string, string> headers);

		private string m_url;
		private WWWForm m_form;
		private byte[] m_postData;
		private WWW m_client;
		private Dictionary<string, string> m_headers = new Dictionary<string, string>();
		private float m_timeout = 10f;

		public OnData OnSuccess;
		public OnError OnFailure;

		private static int m_id = 0;
		/// <summary>
		/// Returns null for an empty url. The handlers start as no-ops so callers can use +=
		/// safely, and the counter only makes GameObject names unique.
		/// </summary>
		public static HttpClient create(string url)
		{
			if (url != null && url.Length > 0)
			{
				string goName = "HttpClient #" + ++m_id;
				GameObject go = new GameObject(goName);
				DontDestroyOnLoad(go);
				HttpClient client = go.AddComponent<HttpClient>();
				client.url = url;
				client.OnSuccess = delegate(string data, Dictionary<string, string> headers) { /* nothing */ };
				client.OnFailure = delegate(string data, Dictionary<string, string> headers) { /* nothing */ };
				return client;
			}
			return null;
		}

		public string url
		{
			get { return m_url; }
			set { m_url = value; }
		}

		public byte[] postData
		{
			get { return m_postData; }
			set { m_postData = value; }
		}

		public void addParameter(string key, string val)
		{
			if (m_form == null)
			{
				m_form = new WWWForm();
			}
			m_form.AddField(key, val);
		}

		/// <summary>
		/// Uses Dictionary.Add, so adding the same header key twice throws.
		/// </summary>
		public void addHeader(string key, string val)
		{
			m_headers.Add(key, val);
		}

		/// <summary>
		/// A raw post body takes priority over form fields, and only it gets Accept-Encoding gzip;
		/// with neither, the request carries no body.
		/// </summary>
		public void Start()
		{
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				Debug.Log(ERROR_NO_INTERNET_ACCESS);
				OnFailure(ERROR_NO_INTERNET_ACCESS, null);
				Destroy(gameObject);
				return;
			}

			if (m_url != null)
			{
				if (m_postData != null)
				{
					// Request responses be gzip encoded.
					m_headers.Add("Accept-Encoding", "gzip");

					m_client = new WWW(m_url, m_postData, m_headers);
				}
				else
				{
					if (m_form != null)
					{
						foreach (KeyValuePair<string, string> h in m_form.headers)
						{
							m_headers[h.Key] = h.Value;
						}
					}
					m_client = (m_form != null) ? new WWW(m_url, m_form.data, m_headers) : new WWW(m_url, null, m_headers);
				}
				StartCoroutine(WaitForRequest());
			}
		}

		/// <summary>
		/// Destroy is deferred by Unity to the end of the frame, so the callbacks below still run
		/// after it is called.
		/// </summary>
		IEnumerator WaitForRequest()
		{
			yield return m_client;
			if (m_client != null)
			{
				Destroy(gameObject);
				if (m_client.error == null)
				{
					string data = m_client.text;

					bool gzipped = false;
					if (m_client.responseHeaders.ContainsKey("CONTENT-ENCODING") && m_client.responseHeaders["CONTENT-ENCODING"].ToLower() == "gzip")
					{
						gzipped = true;
					}
					// Fallback in case we forgot but we're requesting a gzip endpoint..
					if (gzipped || m_url.ToLower().EndsWith(".gz") || m_url.ToLower().Contains(".gz?"))
					{
						try
						{
							using (MemoryStream msi = new MemoryStream(m_client.bytes))
							using (GZipInputStream gs = new GZipInputStream(msi))
							{
								int size = 1024;
								byte[] buffer = new byte[size];

								using (MemoryStream mso = new MemoryStream())
								{
									while (true)
									{
										size = gs.Read(buffer, 0, buffer.Length);

										if (size <= 0)
										{
											break;
										}
										mso.Write(buffer, 0, size);
									}

									byte[] unzipped = mso.ToArray();
									data = System.Text.Encoding.UTF8.GetString(unzipped, 0, unzipped.Length);
								}
							}
						}
						catch (Exception e)
						{
							data = m_client.text;
							e.ToString();
						}
					}

					OnSuccess(data, m_client.responseHeaders);
				}
				else
				{
					OnFailure(m_client.error, m_client.responseHeaders);
				}
			}
		}

		/// <summary>
		/// Counts m_timeout down by frame time once the component is updating; when it reaches zero
		/// the object is destroyed and a timeout failure is reported.
		/// </summary>
		private void Update()
		{
			float dt = Time.deltaTime;
			m_timeout -= dt;
			if (m_timeout <= 0)
			{
				Destroy(gameObject);
				OnFailure("HttpClient timed out on URL: " + m_url, null);
			}
		}

		private void OnDestroy()
		{
			if (m_client != null)
			{
				m_client.Dispose();
				m_client = null;
			}
		}
	}
}
