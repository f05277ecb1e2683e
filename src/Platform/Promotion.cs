/*
 * Builds one promotion from a parsed data dictionary and answers questions about it: whether it is
 * live by server time, which shop item replaces a product, its localized and custom strings, and
 * which bundle template prefab it uses. The constructor reads every field once, and a missing
 * optional section leaves its field null or zero, so the matching getters return null. The last
 * popup time is kept in PlayerPrefs under the promotion id: the constructor reads it back and
 * popupWasShown writes it, so it lasts across sessions. track reports the id and the A/B tracking
 * parameter to FlareTracking.
 */
using UnityEngine;
using System.Collections.Generic;
using utils;

namespace Platform
{
	public class Promotion
	{
		public enum EPromoType
		{
			OneTimeEvent,
			EventOverTime,
			ABTest
		}
		
		public enum EPromoActionType
		{
			InGameItem,
			PremiumProduct,
			CrossPromotion,
			Custom,
			// Opens the promotion's own popup layout (its "popuplayout" parameter).
			Url
		}
		
		public enum EStatsAction
		{
			Displayed,
			Click,
			Purchase
		}

		public const string BUNDLE_ID_KEY			= "bundleid";
		public const string POPUP_LAYOUT_KEY		= "popuplayout";
        public const string PERCENT_OFF             = "percentoff";
        public const string POPUP_LAYOUT_RIGSKINS   = "rigskins";
        public const string POPUP_LAYOUT_DELIVERY_PORT = "delivery_port";
        public const string POPUP_LAYOUT_WEAPONS = "weapons";

        ///////////////////////
        // Members
		private string m_id;
		private bool m_hasPopup;
		private long m_popupShown;
		/// <summary>
		/// Starts at 3600 and nothing in this class changes it; it is only read back through
		/// popupCooldown.
		/// </summary>
		private long m_popupCooldown = 3600; 
		
		private long m_startTime;
		private long m_endTime;
		
		private string m_abTestTrackingParameter;
		private string m_abTestGroup;

		private EPromoType m_type;
		private EPromoActionType m_actionType;
		
		private List<Dictionary<string,object>> m_promotedPremiumProducts;
			
		private string m_localizedTitle;
		private Dictionary<string, object> m_localizedMessage;
		private Dictionary<string, object> m_localizedSplash;
		
		private Dictionary<string, object> m_customParams;
		
		///////////////////////
		// Constructor
		public Promotion(Dictionary<string,object> data)
		{
			m_id 		= data["promotionid"] as string;
			m_hasPopup	= bool.Parse(data["hasPopup"].ToString());
			m_abTestTrackingParameter = data["abTestTrackingParameter"] as string;
			// PlayerPrefs.GetInt gives 0 for a key that was never stored, so a promotion whose
			// popup was never shown reports lastTimeShown 0.
			m_popupShown = PlayerPrefs.GetInt(m_id);
			
			// For example, id "promo1" and parameter "promo1_groupB" give group "groupB", while a
			// parameter no longer than the id makes the group the id itself; if either is null or
			// empty, the group stays null.
			if (!string.IsNullOrEmpty(m_abTestTrackingParameter) && !string.IsNullOrEmpty(m_id))
			{
				//a/b tests' trackingParams contain the promotionId
				//shorten the name, by cutting away the id and the underscore
				if (m_abTestTrackingParameter.Length > m_id.Length)
					m_abTestGroup = m_abTestTrackingParameter.Substring(m_id.Length + 1);
				else
					m_abTestGroup = m_id;
			}
			
			// A start or end that is absent stays 0, which the active property reads as having no
			// bound on that side.
			if (data.ContainsKey("timing"))
			{
				var timing = data["timing"] as Dictionary<string,object>;
				if (timing != null && timing.ContainsKey("start") && timing["start"] != null)
					m_startTime = long.Parse(timing["start"].ToString());
				if (timing != null && timing.ContainsKey("end") && timing["end"] != null)
					m_endTime = long.Parse(timing["end"].ToString());
			}
			
			// A type string not listed here leaves m_type at its default, OneTimeEvent; the action
			// type switch below likewise falls back to InGameItem.
			if (data.ContainsKey("promotionType"))
			{
				switch(data["promotionType"].ToString())
				{
					case "onetime_event":
						m_type = EPromoType.OneTimeEvent;
					break;
					case "event_over_time":
						m_type = EPromoType.EventOverTime;
					break;
					case "abtest":
						m_type = EPromoType.ABTest;
					break;
				}
			}
			
			if (data.ContainsKey("promotionActionType"))
			{
				switch(data["promotionActionType"].ToString())
				{
					case "ingameitem":
						m_actionType = EPromoActionType.InGameItem;
					break;
					case "premiumproduct":
						m_actionType = EPromoActionType.PremiumProduct;
					break;
					case "crosspromotion":
						m_actionType = EPromoActionType.CrossPromotion;
					break;
					case "custom":
						m_actionType = EPromoActionType.Custom;
					break;
					case "url":
						m_actionType = EPromoActionType.Url;
					break;
				}
			}
			
			// Only entries that are dictionaries are kept and other items are dropped; without
			// this key the list stays null and both product lookups return null.
			if (data.ContainsKey("promotedPremiumProducts") && data["promotedPremiumProducts"] is List<object>)
			{
				m_promotedPremiumProducts = new List<Dictionary<string,object>>();
				var products = (data["promotedPremiumProducts"] as List<object>);
				foreach(var p in products)
				{
					if (p is Dictionary<string,object>)
						m_promotedPremiumProducts.Add(p as Dictionary<string,object>);
				}
			}
			
			 // The title is taken through ToString, but message and splash are kept only when they
			 // are dictionaries, since the as cast gives null otherwise.
			 if (data.ContainsKey("localized") && data["localized"] is Dictionary<string,object>)
			{
				var localized = data["localized"] as Dictionary<string,object>;
				if (localized.ContainsKey("title") && localized["title"] != null)
					m_localizedTitle = localized["title"].ToString();
				if (localized.ContainsKey("message") && localized["message"] != null)
					m_localizedMessage = localized["message"] as Dictionary<string,object>;
				if (localized.ContainsKey("splash") && localized["splash"] != null)
					m_localizedSplash = localized["splash"] as Dictionary<string,object>;
			}
			
			if (data.ContainsKey("customParams") && data["customParams"] is Dictionary<string,object>)
			{
				m_customParams = data["customParams"] as Dictionary<string,object>;
			}
		}
		
		//Getters
		public string id { get { return m_id; } }
		public bool hasPopup { get { return m_hasPopup; } }
		public long lastTimeShown { get { return m_popupShown; } }
		
		/// <summary>
		/// Example: with start 1000 and end 2000, now 1500 is active and now 2001 is not; with
		/// start 0 and end 0 the promotion is always active.
		/// </summary>
		public bool active 
		{ 
			get 
			{
				long now = TimeUtils.getServerTime();
				if (m_startTime > 0 && !startTimeActive(now))
					return false;
				if (m_endTime > 0 && now > m_endTime)
					return false;
				return true;
			}
		}
		
		public long startTime { get { return m_startTime; } }
		public long endTime { get { return m_endTime; } }
		
		public string abTestTrackingParameter { get { return m_abTestTrackingParameter; } }
		public string abTestGroup { get { return m_abTestGroup; } }
		
		public EPromoType type { get { return m_type; } }
		public EPromoActionType actionType { get { return m_actionType; } }
		
		public long popupCooldown { get { return m_popupCooldown; } }
		
		public string getLocalizedTitle() { return m_localizedTitle; }
		
		public string getLocalizedMessage(string key) { return getValue(key, m_localizedMessage); }
		
		public string getLocalizedSplash(string key) { return getValue(key, m_localizedSplash); }

		/// <summary>
		/// The localized message of that key, else its splash, else empty.
		/// </summary>
		public string getLocalizedDefault(string key) { return getLocalizedMessage(key) ?? getLocalizedSplash(key) ?? string.Empty; }
		
		public string getCustomParam(string key) { return getValue(key, m_customParams); }
		
		/// <summary>
		/// Returns null when the dictionary was never set or has no such key, which lets
		/// getLocalizedDefault fall through with ??.
		/// </summary>
		private string getValue(string key, Dictionary<string, object> dict)
		{
			if (dict != null && dict.ContainsKey(key))
			{
				return dict[key].ToString();
			}
			return null;
		}
		
		/// <summary>
		/// InGameItem promotions count as started 10 units before m_startTime: with start 1000, now
		/// 995 is active for them but not for other action types.
		/// </summary>
		private bool startTimeActive(long now)
		{
			long startTime = m_startTime;
			if (m_actionType == EPromoActionType.InGameItem)
				startTime -= 10;
			return now >= startTime;
		}
		
		/// <summary>
		/// Returns the shopitemid of the first promoted product whose "replaces" value equals
		/// productId, or null when none matches.
		/// </summary>
		public string getProductReplacement(string productId)
		{
			if (m_promotedPremiumProducts != null  && m_promotedPremiumProducts.Count > 0)
			{
				foreach(var p in m_promotedPremiumProducts)
				{
					if (p["replaces"].ToString() == productId)
						return p["shopitemid"].ToString();
				}
			}			
			return null;
		}
		
		/// <summary>
		/// Matches on "replaces" in the same way and returns that entry's "params", which is null
		/// if it is missing or not a dictionary.
		/// </summary>
		public Dictionary<string,object> getProductParams(string productId)
		{
			if (m_promotedPremiumProducts != null  && m_promotedPremiumProducts.Count > 0)
			{
				foreach(var p in m_promotedPremiumProducts)
				{
					if (p["replaces"].ToString() == productId)
						return p["params"] as Dictionary<string, object>;
				}
			}			
			return null;
		}
		
		/// <summary>
		/// Server time is stored as an int, and the constructor reads it back through GetInt the
		/// next time a Promotion with this id is built.
		/// </summary>
		public void popupWasShown()
		{
			m_popupShown = TimeUtils.getServerTime();
			PlayerPrefs.SetInt(m_id, (int)m_popupShown);
		}
		
		/// <summary>
		/// Sends one "promotion" event with the action name in lowercase, so Click becomes "click",
		/// and uses the A/B tracking parameter as context when the caller gives none.
		/// </summary>
		public void track(EStatsAction action, string context = null)
		{
			var evt = "promotion";
			var data = new Dictionary<string,object>();
			data.Add("name", m_id);
			data.Add("action", action.ToString().ToLower());
			data.Add("trigger", "none");
			data.Add("currency", 0);
			data.Add("price", 0);
			data.Add("context", context != null ? context : m_abTestTrackingParameter);//abtggroup must be adequately named for split testing on backend
			FlareTracking.track_event(evt, data, true);
		}

		/// <summary>
		/// Reads the "bundleid" custom parameter and returns the prefab of the first template with
		/// that Id and a non-null prefab, or null.
		/// </summary>
		public string getPrefab()
		{
			string bundleId = getCustomParam(BUNDLE_ID_KEY);
			if (bundleId != null)
			{
				foreach (var tmp in settings.BundleTemplate.Templates)
				{
					if (tmp.Id == bundleId &&
					    tmp.Prefab != null)
						return tmp.Prefab;
				}
			}
			return null;
		}
	}
}
