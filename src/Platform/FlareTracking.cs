/*
 * Queues tracking events as dictionaries in a static batch and posts the batch as JSON to the
 * configured endpoint. The public static methods go through a lazily created singleton to track().
 * track() adds frame rate, memory, player balances and sector counts to the payload when they are
 * available. It starts a send through mlog() only when no request is pending. mlog() serializes
 * and clears the batch, and on success sends whatever arrived in the meantime. init() must set
 * both a user id and a session id first, or every event is dropped.
 */
using System.Collections.Generic;
using System.Text;

using Engine;
using metaMap;
using MiniJSON;
using settings;
using utils;
using world;
using static world.UserSerialization;

using net;

namespace Platform
{
    public class FlareTracking
    {
        private const string ACTION_USER_ATTR = "USER_ATTR";
        private const string ACTION_CURRENCY_GIVEN = "CURRENCY_GIVEN";
        private const string ACTION_PURCHASE_ITEM = "PURCHASE_ITEM";
        private const string ACTION_EVENT = "EVENT";
        private const string ACTION_SIGNAL_REGISTER = "SIGNAL_REGISTER";
        private const string ACTION_SIGNAL_CONFIG = "SIGNAL_CONFIG";
        private const string SIGNAL_TYPE_APNS = "apns";
        private const string SIGNAL_TYPE_GCM = "gcm";
        private const int COMPRESSION_THRESHOLD_BYTES = 500;

        /// <summary>
        /// Set by call() and cleared in its success and failure handlers; busy is true while it is
        /// non-null.
        /// </summary>
        private HttpClient m_http;
        private string m_user_id;
        private string m_session_id;
        private string m_url;
        private string m_abtest;

        /// <summary>
        /// Static, so queued entries survive destroy(), and a later instance sends them with its
        /// next event.
        /// </summary>
        static List<Dictionary<string, object>> m_batch = new List<Dictionary<string,object>>();
        private static FlareTracking s_instance = null;
        private static FlareTracking instance 
        { 
            get 
            {
                if(s_instance == null)
                {
                    s_instance = new FlareTracking();
                }
                return s_instance;
            } 
        }

        /// <summary>
        /// Creates the singleton if needed. Leaving the user id or session id null keeps tracking
        /// disabled.
        /// </summary>
        public static void init(string user_id, string session_id, string endpoint_url, string abtest)
        {
            instance.m_user_id = user_id;
            instance.m_session_id = session_id;
            instance.m_url = endpoint_url;
            instance.m_abtest = abtest;
        }

        /// <summary>
        /// Drops the singleton, so the next access builds a fresh one with null ids and tracking is
        /// disabled until init() runs again. The static batch is kept.
        /// </summary>
        public static void destroy()
        {
            s_instance = null;
        }

        private static string session_id
        {
            get { return instance.m_session_id; }
        }

        public static string user_id
        {
            get { return instance.m_user_id; }
        }

        public static string abtest
        {
            get { return instance.m_abtest; }
        }

        public static void track_user_attributes (Dictionary<string, object> attributes)
        {
            instance.track(ACTION_USER_ATTR, attributes, null, true);
        }

        public static void track_currency_given (int amount, string currency) 
        {
            instance.track(ACTION_CURRENCY_GIVEN, new Dictionary<string, object>() { { "vamount", amount}, {"vcurr", currency} }, null, true);
        }

        /// <summary>
        /// When sendToMixpanel is false, the payload gets no dashboard key.
        /// </summary>
        public static void track_event (string name, Dictionary<string, object> payload = null, bool sendToMixpanel = true) 
        {
		    instance.track(ACTION_EVENT, new Dictionary<string, object>() { {"eventName", name} }, payload, sendToMixpanel);
        }

        public static void signal_register (string type, string code)
        {
            instance.track(ACTION_SIGNAL_REGISTER, new Dictionary<string, object>() { {"type", type}, {"code", code} }, null, true);
        }

        public static void signal_config(bool enabled)
        {
            // The flag is sent as the string "1" or "0", not as a boolean.
            instance.track(ACTION_SIGNAL_CONFIG, new Dictionary<string, object>() { {"enabled", enabled ? "1" : "0"} }, null, true);
        }

		public delegate void OnData(string data);
		public OnData OnSuccess;

        private bool busy
        {
            get { return m_http != null; }
        }

        private static bool enabled
        {
			get { return user_id != null && session_id != null; }
        }

        /// <summary>
        /// Serializes the whole batch, starts the request, then clears the batch. It does nothing
        /// while disabled, leaving queued entries in place.
        /// </summary>
        private void mlog ()
        {
            if (enabled)
            {
                string data = Json.Serialize(m_batch);
                // The copy is taken before Clear() below, so the failure handler still has the
                // entries to put back.
                List<Dictionary<string, object>> sent = new List<Dictionary<string, object>>(m_batch);
                // A failed batch goes back to the front of the queue and is sent with the next
                // event; resending at once would repeat without pause while offline.
                call(m_url + "event/1/mlog", data, mlog_success, delegate(string failData)
                {
                    m_batch.InsertRange(0, sent);
                });
                m_batch.Clear();
            }

        }

        /// <summary>
        /// Entries queued while the request was out did not call mlog because busy was true; they
        /// are sent from here.
        /// </summary>
        private void mlog_success (string data)
        {
            if (m_batch.Count > 0)
            {
                mlog();
            }
        }

        /// <summary>
        /// When a payload is passed, keys are written into the caller's own dictionary, not into a
        /// copy. Events arriving while disabled are not queued at all.
        /// </summary>
        private void track(string action, Dictionary<string, object> attr, Dictionary<string, object> payload = null, bool sendToMixpanel = true)
        {
            if (enabled)
            {
                if (payload == null)
                {
                    payload = new Dictionary<string, object>();
                }

                if (sendToMixpanel)
                {
                    payload["dashboard"] = "mixpanel";
                }

                // include fps and memory information in the payload
                if (FPS.Frames > 0)
                {
                    payload["fps"] = FPS.Frames;
                    // Memory is divided by 1024 twice and cast to uint: 268,435,456 becomes 256.
                    payload["mem_used_mb"] = (uint)(MemoryManager.Used / 1024 / 1024);
                }

                // Player fields are added only once the player is loaded and a home player exists.
                if (Player.loaded())
                {
                    Player p = Player.getPlayer(UserSerialization.ELocation.Home);
                    if (p != null) 
                    {
                        payload["balance_influence"] = p.getResource(EResource.Influence);
                        payload["balance_phazon"] = p.getResource(EResource.Phazon);
                        payload["balance_credits"] = p.getResource(EResource.Credits);
                        payload["balance_battle_xp"] = p.Tier.Points;
                        payload["total_time_spent_in_game"] = SessionTracker.getTimeInGame();
                        payload["user_leaderboard_rating"] = p.Rating;
                        payload["mechs_owned"] = p.MechData.totalMechs();

                        // getPowerCellTracking writes its own keys into the same payload
                        // dictionary.
                        p.MechData.getPowerCellTracking(payload);

                    }
                }

                if (MetaData.loaded(UserSerialization.ELocation.Home))
                {

                    MetaData meta = MetaData.getMetaData(UserSerialization.ELocation.Home); 
                    payload["sectors_opened"] = meta.numUnlockedSectors();
                    payload["sectors_owned"] = meta.numOwnedSectors();

                }

                Dictionary<string, object> batchEntry = new Dictionary<string, object>(){
                { "action", action }, 
                { "attr", attr }, 
                { "payload", payload }, 
                { "sid", m_session_id },
                { "appversion", "r1473263820.build15" }
                };

                m_batch.Add(batchEntry);

                // With a request pending, the entry just waits in the batch for mlog_success to
                // pick it up.
                if (!busy)
                {
                    mlog();
                }
            }
        }

        /// <summary>
        /// With a null or empty url, no client is created, m_http stays null and neither callback
        /// ever runs. Each handler calls its callback before clearing m_http.
        /// </summary>
        private void call (string url, string postData =  null, OnData onSuccess = null, OnData onFailure = null)
        {
            if (url != null && url.Length > 0)
            {
                m_http = HttpClient.create(url);
                if (postData != null)
                {
                    m_http.postData = Encoding.UTF8.GetBytes(postData);
                }

                m_http.OnSuccess += delegate(string data, Dictionary<string, string> headers) 
                {
                    if (onSuccess != null) {
                        onSuccess(data);
                    }
                    m_http = null;
                };

                m_http.OnFailure += delegate(string data, Dictionary<string, string> headers) 
                {
                    if (onFailure != null) {
                        onFailure(data);
                    }
                    m_http = null;
                };
            }
        }
    }
}
