using System;
using System.Collections.Generic;
using System.Text.Json;
using net;

namespace utils
{
	/// <summary>
	/// Downloads the manifest, which gives the revision of the data the client loads (the config and
	/// the strings are named by it, and the caches are kept per revision). The callers retry.
	/// </summary>
	public class ManifestManager
	{
		public delegate void Callback();

		public const string URL = "https://config.example/macro/manifest.json";

		public static event Callback OnManifestReady;
		public static event Callback OnManifestFailure;

		static int m_revision;

		/// <summary>
		/// The revision of the last manifest loaded; 0 before one is.
		/// </summary>
		public static int revision
		{
			get { return m_revision; }
		}

		public static void init()
		{
			HttpClient client = HttpClient.create(URL);
			client.OnSuccess += onDownloadSuccess;
			client.OnFailure += onDownloadFailure;
		}

		static void onDownloadSuccess(string data, Dictionary<string, string> headers)
		{
			try
			{
				using (JsonDocument manifest = JsonDocument.Parse(data))
				{
					m_revision = manifest.RootElement.GetProperty("revision").GetInt32();
				}
			}
			catch (Exception e)
			{
				onDownloadFailure("manifest not parsed: " + e.Message, headers);
				return;
			}
			if (OnManifestReady != null)
			{
				OnManifestReady();
			}
		}

		static void onDownloadFailure(string message, Dictionary<string, string> headers)
		{
			Engine.Logger.Crash("[ManifestManager] failed to load " + URL + " error=" + message);
			if (OnManifestFailure != null)
			{
				OnManifestFailure();
			}
		}
	}
}
