using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using UnityEngine;
using net;

namespace utils
{
	/// <summary>
	/// The localized strings: tables of key to text. The "internal" table comes with the client
	/// (Resources/Strings/internal) and answers before init; init downloads the other tables for the
	/// manifest's revision. A text names its substitutions in braces: "{value}".
	/// </summary>
	public class Localizer
	{
		public delegate void Callback();

		const string LANGUAGE = "en";

		public static event Callback OnComplete;
		public static event Callback OnFailure;

		static Dictionary<string, Dictionary<string, string>> m_tables;
		static string m_url;

		public static void init()
		{
			m_url = "https://config.example/macro/strings." + ManifestManager.revision + "." + LANGUAGE + ".json";
			HttpClient client = HttpClient.create(m_url);
			client.OnSuccess += onDownloadSuccess;
			client.OnFailure += onDownloadFailure;
		}

		static void onDownloadSuccess(string data, Dictionary<string, string> headers)
		{
			Dictionary<string, Dictionary<string, string>> tables;
			try
			{
				tables = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(data);
			}
			catch (JsonException e)
			{
				onDownloadFailure("strings not parsed: " + e.Message, headers);
				return;
			}
			if (tables == null)
			{
				onDownloadFailure("strings not parsed", headers);
				return;
			}
			foreach (KeyValuePair<string, Dictionary<string, string>> table in tables)
			{
				Tables[table.Key] = table.Value;
			}
			if (OnComplete != null)
			{
				OnComplete();
			}
		}

		static void onDownloadFailure(string message, Dictionary<string, string> headers)
		{
			Engine.Logger.Crash("[Localizer] failed to load " + m_url + " error=" + message);
			if (OnFailure != null)
			{
				OnFailure();
			}
		}

		static Dictionary<string, Dictionary<string, string>> Tables
		{
			get
			{
				if (m_tables == null)
				{
					m_tables = new Dictionary<string, Dictionary<string, string>>();
					TextAsset text = Resources.Load<TextAsset>("Strings/internal");
					m_tables["internal"] = text != null ? JsonSerializer.Deserialize<Dictionary<string, string>>(text.text) : new Dictionary<string, string>();
				}
				return m_tables;
			}
		}

		/// <summary>
		/// The text of key in table with its substitutions made; a missing key gives the key.
		/// </summary>
		public static string lookup(string table, string key, Dictionary<string, string> subs = null)
		{
			return find(table, key, subs) ?? key;
		}

		/// <summary>
		/// The text of a key in "table:key" form, without substitutions.
		/// </summary>
		public static string lookup(string key)
		{
			return lookup(key, null);
		}

		/// <summary>
		/// The same for a key in "table:key" form; a missing key gives the key as it was given.
		/// </summary>
		public static string lookup(string key, Dictionary<string, string> subs)
		{
			int colon = key.IndexOf(':');
			return (colon > 0 ? find(key.Substring(0, colon), key.Substring(colon + 1), subs) : null) ?? key;
		}

		/// <summary>
		/// Whether table has a text for key.
		/// </summary>
		public static bool exists(string table, string key)
		{
			return find(table, key, null) != null;
		}

		static string find(string table, string key, Dictionary<string, string> subs)
		{
			Dictionary<string, string> strings;
			string text;
			if (table == null || key == null || !Tables.TryGetValue(table, out strings) || !strings.TryGetValue(key, out text))
			{
				return null;
			}
			if (subs != null)
			{
				foreach (KeyValuePair<string, string> sub in subs)
				{
					text = text.Replace("{" + sub.Key + "}", sub.Value);
				}
			}
			return text;
		}

		/// <summary>
		/// The language the strings are loaded in.
		/// </summary>
		public static string systemLanguage
		{
			get { return LANGUAGE; }
		}

		/// <summary>
		/// Substitutions for lookup, one named value; more are chained with add.
		/// </summary>
		public static Substitutions sub(string name, string value)
		{
			return new Substitutions().add(name, value);
		}

		public class Substitutions : Dictionary<string, string>
		{
			public Substitutions add(string name, string value)
			{
				this[name] = value;
				return this;
			}
		}

		/// <summary>
		/// A whole number with the language's digit grouping: 12345 reads "12,345".
		/// </summary>
		public static string formatNumber(int value)
		{
			return formatNumber(value, "N0");
		}

		/// <summary>
		/// A number in the given .NET format ("N0", "N1", ...) with the language's separators.
		/// </summary>
		public static string formatNumber(int value, string format)
		{
			return value.ToString(format, CultureInfo.GetCultureInfo(LANGUAGE));
		}
	}
}
