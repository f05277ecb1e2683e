/*
 * Runs the alliance join and apply flows and reports their outcome. startApply opens a Yes/No
 * popup holding the alliance name, header and insignia; on Yes, onApplyJoin sends an apply request
 * with the text the player typed. startJoin sends a direct join request with the current user id.
 * Both requests end in onJoinResult, which shows an error banner on failure and then hands the
 * success flag to the caller's callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using net;
using world.alliance;
using utils;

namespace UI {
	public class JoinFlowHelper {
		
		/// <summary>
		/// Only error 204 disables joining; any other result, including other errors, counts as
		/// allowed.
		/// </summary>
		public static bool joinEnabled(Alliance targetAlliance){
			AllianceResult result = targetAlliance.canPlayerJoin();
			if(result.Error == 204){
				return false;
			}
			else {
				return true;
			}
		}
		
		
		public delegate void Result(bool success);
		// Just for readability in functions
		
		public static void startApply(AllianceInfo info, Result onResult) {
			Dictionary<string, string> subs = new Dictionary<string, string>(){{"value", info.Name}};
			
			PopupLayer popup = new PopupLayer(Localizer.lookup("notices", "alliance_joinRequestBody", subs), PopupLayer.EType.YesNo);  
			
			popup.InputStartText = Localizer.lookup("notices", "alliance_joinRequestBody");
			
			// The closure passes the popup itself as data, ignoring the callback's own data
			// argument, so onApplyJoin can read the typed input.
			popup.OnResult = delegate (PopupLayer.EResult result, object data) {
				onApplyJoin(result, popup, info.Id, onResult);
			};
			
			popup.Header = Localizer.lookup("notices", "alliance_joinQueryHeader", subs);
			
			// Add icon
			popup.Insert = delegate(Transform trans) { 
				setInsignia(trans, info.Insignia);
			};
			
			popup.AdditionalCameras = new List<Camera>(){NGUIUtils.UiCam};

			LayerManager.Current.addLayer(popup);
		}

		public static void startJoin(string allianceId, Result onResult) {
			// Get user id
			int userId = CYTATEC.instance.getUserId();
			
			// Join send request
			Alliance.join(allianceId, userId,
				delegate(AllianceResult result) {
				onJoinResult(result, onResult);
			});
		}
					
		private static void onApplyJoin(PopupLayer.EResult result, object data, string allianceId, Result onResult) {
			if (result == PopupLayer.EResult.Yes) {
				// The cast depends on the closure in startApply passing the popup as data.
				PopupLayer popup = (PopupLayer)data;

				Alliance.apply(allianceId, popup.getCurrentInput(), delegate(AllianceResult resultApply) {
					onJoinResult(resultApply, onResult);
				});
			} else {
				onResult(false);
			}
		}

		private static void setInsignia(Transform trans, string allianceInsignia) {
			AllianceBadge.CreateForPopup(trans, allianceInsignia);
		}

		public static void onJoinResult(AllianceResult _result, Result onResult, Dictionary<string, string> subs = null) {
			if(!_result.isOK()) {
				
				string header;
				String body;
				// Error 220 takes a fixed header and an unknown-player body instead of keys built
				// from the code.
				if(_result.Error == 220){
					header = Localizer.lookup("notices", "alliance_error_header_213");	// This is the old identifier for the user is not member of this alliance
					body = Localizer.lookup("meta", "unknownPlayer");
				}
				else {
					// Keys are built from the error code, e.g. error 207 looks up
					// alliance_error_header_207 and alliance_error_desc_207.
					header = Localizer.lookup("notices", "alliance_error_header_" + _result.Error);
					body = Localizer.lookup("notices", "alliance_error_desc_"+_result.Error, subs);
				}
				
				showPopup(header, body, _result.Alliance);
			}
			
			// The callback may be null and runs after any error banner has been queued, receiving
			// the same isOK result.
			if(onResult != null) {
				onResult(_result.isOK());
			}
		}
		
		public static void showPopup(string header, string desc, Alliance alliance){
			BannerLayer layer = new BannerLayer(desc);
			
			layer.Header = header;
			
			// The insignia insert is only attached when the result carries an alliance.
			if(alliance != null) {
				layer.Insert = delegate(Transform trans) { 
					onAddInsignia(trans, alliance);
				};
			}
			
			layer.AdditionalCameras = new List<Camera>(){NGUIUtils.UiCam};
			
			LayerManager.Current.addLayer(layer);
		}
		private static void onAddInsignia(Transform trans, Alliance alliance) {
			AllianceBadge.CreateForPopup(trans, alliance.Info.Insignia);
		}
	}
}
