/*
 * Runs CYTATEC.instance initialisation and, on success, copies the session-start payload it
 * returns into static state across the client: server time, tracking, session timers, promos,
 * prompt users, chat configuration, balance values, reminders, zone wars, power cells, ratings and
 * flags. Perform attaches both callbacks before calling init, and whichever callback runs detaches
 * both. Success completes the job. Failure logs a crash, disables the client and never calls
 * OnComplete, so the batch stops here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using settings;
using daltezo.chat;
using meta;
using Platform;
using UnityEngine;
using utils;
using world;
using net;

public class InitCYTATEC: utils.BatchJob {
	public InitCYTATEC () : base () {

		AddDependency (typeof (InitEnvironments));
		AddDependency (typeof (InitGameCenter));
		AddDependency (typeof (InitPlayGameServices));
		AddDependency (typeof (InitLocalizer));
		AddDependency (typeof (InitProcessManager));
		AddDependency (typeof (InitVerifyNetworkReachability));
	}

	/// <summary>
	/// Handlers are attached before init() so that a callback raised during init itself is not
	/// missed.
	/// </summary>
	public override void Perform() {
		CYTATEC.instance.OnInitFailure += OnCYTATECFailure;
		CYTATEC.instance.OnInitSuccess += OnCYTATECReady;
		CYTATEC.instance.init ();
	}

	private void OnCYTATECReady( Dictionary<string,object> sessionStartPayload) {
		Logger.Init();
		
		// The "time" key is required: the dictionary indexer throws if it is absent, and the
		// handler then never reaches OnComplete. "payer" near the end is required in the same way.
		long serverTime = Int64.Parse(sessionStartPayload["time"].ToString());
		TimeUtils.Init( serverTime);

        // Tracking starts only when all three of suid, ssid and surl are present; otherwise
        // neither FlareTracking nor the loading tracker is initialised here.
        if (sessionStartPayload.ContainsKey("suid") && sessionStartPayload.ContainsKey("ssid") && sessionStartPayload.ContainsKey("surl"))
        {
            // A missing, null or empty abtest value reaches FlareTracking.init as null; for
            // example, "" becomes null while "B" stays "B".
            string disabled_abtest = null;
            if (sessionStartPayload.ContainsKey("abtest") && sessionStartPayload["abtest"] != null)
            {
                disabled_abtest = sessionStartPayload["abtest"].ToString();
                if (disabled_abtest.Length == 0)
                {
                    disabled_abtest = null;
                }
            }
		    FlareTracking.init(sessionStartPayload["suid"].ToString(), sessionStartPayload["ssid"].ToString(), sessionStartPayload["surl"].ToString(), disabled_abtest);
            LoadingInstance.trackInit(null);
        }

		// The three timers are used only when all are present, and a value that is not a whole
		// number makes Int64.Parse throw.
		if (sessionStartPayload.ContainsKey ("time_in_game") && sessionStartPayload.ContainsKey ("time_at_command_rank") && sessionStartPayload.ContainsKey ("time_at_tier")) {
			SessionTracker.init(
				Int64.Parse(sessionStartPayload["time_in_game"].ToString()),
				Int64.Parse(sessionStartPayload["time_at_command_rank"].ToString()),
				Int64.Parse(sessionStartPayload["time_at_tier"].ToString()));
		}
		
		// When the key is present, PromoManager.init always runs, with null if the value is null
		// or is not a List<object>; when the key is absent, init is not called here.
		if (sessionStartPayload.ContainsKey ("promo")) {
			List<object> promoList = null;
			if( sessionStartPayload["promo"] != null) {
				promoList = sessionStartPayload["promo"] as List<object>;
			}
			PromoManager.init( promoList);
		}
		
		//
		//	Overwrite prompt user account, used by all platforms for user override.
		//
		if (sessionStartPayload.ContainsKey ("gc_prompt_id") && sessionStartPayload.ContainsKey ("gc_prompt_name")) {
			// Game Center values take precedence, and the Play Game Services pair is used only
			// when no complete Game Center pair exists.
			GameCenterManager.setOverwritePromptUser( sessionStartPayload["gc_prompt_id"].ToString(), sessionStartPayload["gc_prompt_name"].ToString());
		}
		else if (sessionStartPayload.ContainsKey ("gpgs_prompt_id") && sessionStartPayload.ContainsKey ("gpgs_prompt_name")) {
			PlayGameServicesManager.setOverwritePromptUser( sessionStartPayload["gpgs_prompt_id"].ToString(), sessionStartPayload["gpgs_prompt_name"].ToString());
		}

		// Chat needs a domain plus either a BOSH URI or a hostname; otherwise an empty ChatConfig
		// still replaces any earlier one.
		if (sessionStartPayload.ContainsKey ("xmppdomain") && (sessionStartPayload.ContainsKey ("xmppboshuri") || sessionStartPayload.ContainsKey ("xmpphostname"))) {
            ChatConfig config = new ChatConfig();
			// Formatting with the invariant culture keeps the handle's digits independent of the
			// device locale.
			config.UserHandle = CYTATEC.instance.getUserId().ToString(CultureInfo.InvariantCulture);
			config.Password = CYTATEC.instance.getSessionToken();
			config.UserName = CYTATEC.instance.getUserName();
			config.ChatServiceName = "dawnofsteel";
			config.XmppResource = "dosclient";
			config.XmppDomain = sessionStartPayload["xmppdomain"].ToString();
			if (sessionStartPayload.ContainsKey("xmppboshuri"))
			{
				config.XmppBoshUri = sessionStartPayload["xmppboshuri"].ToString();			
			}
			if (sessionStartPayload.ContainsKey("xmpphostname"))
			{
				config.XmppHostname = sessionStartPayload["xmpphostname"].ToString();
				int newPort;
				// The port is read only alongside a hostname, and a value that TryParse rejects,
				// such as "abc", leaves XmppPort at the ChatConfig default.
				if (sessionStartPayload.ContainsKey("xmppport") && int.TryParse(sessionStartPayload["xmppport"].ToString(), out newPort))
				{
					config.XmppPort = newPort;
				}
			}
		    ChatController.Instance.ChatConfig = config;
		} else {
            ChatController.Instance.ChatConfig = new ChatConfig();
		}

		if (sessionStartPayload.ContainsKey ("CLAMP_BATTLE_POINTS")) {
			// bool.Parse accepts "true" or "false" in any letter case and throws on anything else,
			// such as "1".
			SessionStatus.CLAMP_BATTLE_POINTS = bool.Parse(sessionStartPayload["CLAMP_BATTLE_POINTS"].ToString());
		}

		if (sessionStartPayload.ContainsKey ("PVP_LOOT_MULTIPLIER")) {
			// With the invariant culture, "1.5" reads as 1.5 even on devices whose locale uses a
			// comma as the decimal separator.
			BalanceSettings.PVP_LOOT_MULTIPLIER = Convert.ToSingle (sessionStartPayload["PVP_LOOT_MULTIPLIER"], CultureInfo.InvariantCulture);
		}

		if (sessionStartPayload.ContainsKey ("PVE_LOOT_MULTIPLIER")) {
			BalanceSettings.PVE_LOOT_MULTIPLIER = Convert.ToSingle (sessionStartPayload["PVE_LOOT_MULTIPLIER"], CultureInfo.InvariantCulture);
		}

		// Unlike the guarded keys above, these are assigned every session and take whatever
		// SettingsReader returns when the key is absent.
		BalanceSettings.ARENA_TIMEOUT = SettingsReader.getPossibleInt (sessionStartPayload, "ARENA_TIMEOUT");
		BalanceSettings.ENEMY_TIMEOUT = SettingsReader.getPossibleInt (sessionStartPayload, "ENEMY_TIMEOUT");

		//Reminder Notifications
		if (sessionStartPayload.ContainsKey ("ONE_DAY_REMINDER_DELAY")) {
			settings.ClientSettings.ReminderNotificationsRTVs["ONE_DAY_REMINDER_DELAY"] = int.Parse(sessionStartPayload["ONE_DAY_REMINDER_DELAY"].ToString());
		}
		if (sessionStartPayload.ContainsKey ("ONE_WEEK_REMINDER_DELAY")) {
			settings.ClientSettings.ReminderNotificationsRTVs["ONE_WEEK_REMINDER_DELAY"] = int.Parse(sessionStartPayload["ONE_WEEK_REMINDER_DELAY"].ToString());
		}

		//Zone Wars
		settings.ClientSettings.ZoneWarsActive = false;
		// ZoneWarsActive was just reset, so it is true only if this session's comma list holds the
		// user id exactly; with "12,34", user 34 matches, but with "12, 34" it does not, because "
		// 34" keeps its space.
		if (sessionStartPayload.ContainsKey ("ZONE_WAR")) {
			string zonewarUsersString = sessionStartPayload["ZONE_WAR"].ToString();
			string[] zonewarUsersArray = zonewarUsersString.Split(',');
			settings.ClientSettings.ZoneWarsActive = (Array.IndexOf(zonewarUsersArray, CYTATEC.instance.getUserId().ToString()) >= 0);
		}

		//Power Cells
		if (sessionStartPayload.ContainsKey ("POWER_CELLS")) {
			// POWER_CELLS is written only when present and otherwise keeps its previous value; the
			// recharge time below is written every time.
			settings.ClientSettings.POWER_CELLS = SettingsReader.getPossibleBool (sessionStartPayload, "POWER_CELLS");
		}
		settings.ClientSettings.POWER_CELL_RECHARGE_TIME = SettingsReader.getPossibleInt (sessionStartPayload, "POWER_CELL_RECHARGE_TIME");

		//Boost Refund
		settings.ClientSettings.DELIVERY_PORT_MATURE_TIME = SettingsReader.getPossibleInt(sessionStartPayload, "DELIVERY_PORT_MATURE_TIME");

		//Ability Button Debug
		settings.ClientSettings.ABILITY_BUTTON_DEBUG = SettingsReader.getPossibleBool(sessionStartPayload, "ABILITY_BUTTON_DEBUG");

		//Allow alliance skins
		settings.ClientSettings.ALLOW_ALLIANCE_SKINS = SettingsReader.getPossibleBool(sessionStartPayload, "ALLOW_ALLIANCE_SKINS");

		// ELO Rank
		settings.Settings.RATING_K_FACTOR_WIN = SettingsReader.getPossibleFloat(sessionStartPayload, "RATING_K_FACTOR_WIN");
		settings.Settings.RATING_K_FACTOR_LOSE = SettingsReader.getPossibleFloat(sessionStartPayload, "RATING_K_FACTOR_LOSE");
		settings.Settings.RATING_K_FACTOR_DIV = SettingsReader.getPossibleFloat(sessionStartPayload, "RATING_K_FACTOR_DIV");

		settings.Settings.RATING_BRACKET = SettingsReader.getPossibleInt(sessionStartPayload, "RATING_BRACKET");
		
		//Rate the game
		if (sessionStartPayload.ContainsKey ("ENABLE_RATE_GAME")) {
			RateGameData.RatingEnabled = bool.Parse(sessionStartPayload["ENABLE_RATE_GAME"].ToString());
		}
		//ToD
		if (sessionStartPayload.ContainsKey ("HINT_OF_THE_DAY")) {
			settings.ClientSettings.HintOfTheDayKey = sessionStartPayload["HINT_OF_THE_DAY"].ToString();
		}

		//No test defense for clan
		if (sessionStartPayload.ContainsKey ("DISABLE_ALLIANCE_TEST_DEFENSE")) {
			// The key's presence alone enables this, and its value, even "false", is ignored.
			settings.ClientSettings.DisableAllianceTestDefense = true;
		}

		if (sessionStartPayload.ContainsKey ("ENABLE_NEW_RETRY")) {
			CYTATEC.instance.USE_NEW_RETRY = bool.Parse(sessionStartPayload["ENABLE_NEW_RETRY"].ToString());
		}

		PurchaseManager.payer = bool.Parse(sessionStartPayload["payer"].ToString());

		// Both handlers are detached so that a later init on the shared instance does not run this
		// job's callbacks again.
		CYTATEC.instance.OnInitSuccess -= OnCYTATECReady;
		CYTATEC.instance.OnInitFailure -= OnCYTATECFailure;

		OnComplete();
	}

	private void OnCYTATECFailure(string error) {
		// OnComplete is never called on this path, so the client stays on the disabled screen.
		StatsManager.init_failed(GetType().Name);
		CYTATEC.instance.OnInitSuccess -= OnCYTATECReady;
		CYTATEC.instance.OnInitFailure -= OnCYTATECFailure;
		Logger.Crash("CYTATEC init failed: " + error);
		UI.Fatals.ClientDisabled();
	}
}
