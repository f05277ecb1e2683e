/*
 * Loads one JSON configuration into static state. init builds a file name from the namespace saved
 * in PlayerPrefs, or from the manifest revision when none is saved. It then parses a bundled
 * resource, a cached copy or a downloaded one. parse stores the dictionary, exposes its assets
 * section, caches the raw text under the file name and raises OnConfigReady. Download and parse
 * failures both go through onDownloadFailure, which raises OnConfigFailure, or disables the client
 * when no handler is set.
 */
using System.Collections.Generic;
using net;
using MiniJSON;
using UnityEngine;
using UI;
using Engine;
using static title.ProgressBar;

namespace utils
{
	public class ConfigManager
	{
		public delegate void Callback();

		private static string m_namespace = string.Empty;
		private static string m_filename;
		private static string m_url;
		private static bool USE_LOCAL_CONFIG = false;
		
		private static Dictionary<string,object> m_config;

		public static ConfigManager.Callback OnConfigReady;
		public static ConfigManager.Callback OnConfigFailure;
		
		public static Dictionary<string,object> Assets;
		public ConfigManager()
		{
		}

		public static void init()
		{
			if( PlayerPrefs.HasKey("namespace") )
			{
				string ns = PlayerPrefs.GetString("namespace");
				if ( ns != null && ns.Length > 0 ) {
					m_namespace = ns;
				}
			}

			if ( m_namespace.Length > 0 ) {
				// For example, the namespace "dev" gives config.dev.json.gz once the suffix below
				// is added, and both branches get that suffix.
				m_filename = "config." + m_namespace + ".json";
			} else {
				m_filename = "config." + ManifestManager.revision + ".json";
			}
			
			m_filename += ".gz";
				
			if ( USE_LOCAL_CONFIG ) {
				TextAsset text = Resources.Load<TextAsset>("Configuration/config.json");
				parse(text.text);
			} else {
				if ( StringCache.Exists(m_filename) ) {
					parse(StringCache.Get(m_filename));
				} else {
					m_url = "https://config.example/macro/" + m_filename;
					
					HttpClient client = HttpClient.create( m_url );
					client.OnSuccess += onDownloadSuccess;
					client.OnFailure += onDownloadFailure;
				}
			}
		}

		public static string Namespace
		{
			get { return m_namespace; }
			set {
				// Null is stored as empty, so the next init falls back to the revision-based file
				// name.
				m_namespace = (value == null) ? string.Empty : value;
				PlayerPrefs.SetString("namespace", m_namespace);
			}
		}

		public static Dictionary<string,object> config
		{
			get { return m_config; }
		}
		
		public static void destroy()
		{
			m_config = null;	
		}

		private static void onDownloadSuccess(string data, Dictionary<string,string> headers)
		{
			parse(data);
		}

		private static void onDownloadFailure(string message, Dictionary<string,string> headers)
		{
			Logger.Crash("[ConfigManager] failed to load " + m_url + " error=" + message);
			
			if ( OnConfigFailure != null ) {
				OnConfigFailure();
			} else {
				UI.Fatals.ClientDisabled();
			}
		}
		
		private static void parse( string config )
		{
			object dict = Json.Deserialize( config );
			
			if ( dict is Dictionary<string,object> ) {
				m_config = dict as Dictionary<string,object>;
			}
			
			if ( m_config == null ) {
				Logger.Crash("[ConfigManager] config was not successfully parsed");
				onDownloadFailure(null,null);
			} else {
				// deref
				if ( !USE_LOCAL_CONFIG ) {
					Assets = (Dictionary<string,object>)m_config["assets"];

					if ( !StringCache.Exists(m_filename) ) {
						StringCache.Set(m_filename,config);
					}
				}

				// This is invoked without a null check. A cached config is parsed inside init
				// itself, so the handler must be set before init is called.
				OnConfigReady();
			}
		}
	}
}
