/*
 * After the notification, template and CYTATEC jobs, reads the user record, loads it into the Home
 * serialization slot and builds a temporary Player from the Home blob to report a stats payload.
 * The Temp player is cleared after reporting. A null player skips the stats but still completes,
 * while a read failure disables the client without completing.
 */
using System;
using System.Collections.Generic;
using global;
using global;
using meta;
using Platform;
using UnityEngine;
using world;
using system = System;
using utils;
using net;
using rpc;
using Player = world.Player;

public class InitUser: utils.BatchJob {

	public InitUser () : base () {
		AddDependency( typeof( InitNotifications));
		AddDependency( typeof( InitTemplates));
		AddDependency( typeof( InitCYTATEC));
	}

	public override void Perform() {
		ResponsePromise promise = User.read( CYTATEC.instance.getUserId());
		promise.onSuccess = OnUserLoadSuccess;
		promise.onFailure = OnUserLoadFailure;
	}
	
	private void OnUserLoadSuccess(object userData) {
		UserSerialization.load( userData, UserSerialization.ELocation.Home);
		Player player = Player.load( UserSerialization.GetPlayerBlob( UserSerialization.ELocation.Home), UserSerialization.ELocation.Temp);

		if( player != null) {
			string currentLocale = LocaleManager.getCurrentLocale();
			string location = currentLocale;
			// "en_US" gives the location "US"; a locale without an underscore, or null, is used as
			// is.
			if (currentLocale != null && currentLocale.Contains("_"))
			{
				location = currentLocale.Split('_')[1];
			}
			
			string displayLanguage = Localizer.systemLanguage;
			// Only these four codes are remapped, for example "pt" to "pt-BR"; any other language
			// passes through unchanged.
			if (displayLanguage == "raw") {
				displayLanguage = "en";
			} else if (displayLanguage == "es") {
				displayLanguage = "es-ES";
			} else if (displayLanguage == "pt") {
				displayLanguage = "pt-BR";
			} else if (displayLanguage == "zh") {
				displayLanguage = "zh-TW";
			}
			
			var payload = new Dictionary<string, object> {
				{"tier", player.Tier.Level}, 
				{"command_rank", player.CommandRank}, 
				{"location", location}, 
				{"locale", currentLocale}, 
				{"push_enabled", !(NotificationsManager.Token == null)}, 
				{"pvp_user", player.isPvpActive()}, 
				{"clan_user", !system.String.IsNullOrEmpty(player.Alliance)},
				{"guild_id", player.Alliance},
				{"model", SystemInfo.deviceModel},
				{"game_uid", CYTATEC.instance.getUserId()},
				{"displayLanguage", displayLanguage},
				{"utcOffset", TimeUtils.getUtcOffsetMinutes()},
				{"own_base_template", player.MapIndex}
			};
			
			if (world.alliance.Alliance.PlayerAlliance != null) {
				payload["guild_number_payers"] = world.alliance.Alliance.PlayerAlliance.NumPayers();
			}
			
			if( FlareTracking.abtest != null)
			{
				payload[ "abtest"] = FlareTracking.abtest;
			}

			payload["platformName"] = "Android";
			// For an operatingSystem string such as "Android OS 10 / API-29", the part before the
			// slash is "Android OS 10 ", and removing the prefix and trimming gives "10".
			payload["platformVersion"] = UnityEngine.SystemInfo.operatingSystem.Split('/')[0].Replace("Android OS", string.Empty).Trim();
			payload["arch"] = UnityEngine.SystemInfo.deviceModel;

			payload["cloud_enabled"] = false;

			StatsManager.user( payload);

			// Only the Temp slot is cleared, and the Home serialization loaded above remains.
			Player.clearPlayer( UserSerialization.ELocation.Temp);
		}
		OnComplete();
	}
	
	private void OnUserLoadFailure(int code) {
		StatsManager.init_failed(GetType().Name);
		string crashText = "InitUser failed: code=" + code;
		Logger.Crash(crashText);
		UI.Fatals.ClientDisabled();
	}
}
