/*
 * Builds and runs the in-game settings screen: it fills a prefab's sections with localized labels,
 * wires buttons and sliders, and reacts to player edits. Start creates a blurred backdrop, calls
 * each setup method, and registers the back-button handler. Paid renames, Play Games sign-in and
 * linking, and account transfer codes each send a server request and finish in success and failure
 * callbacks. The m_busy flag spans these requests and is cleared when they finish or an alert is
 * dismissed. Closing destroys the object after a short delay, and OnDestroy then releases the
 * backdrop, restores the default back handler and calls the callback given to create.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using Engine.audio;
using utils;
using net;
using world;
using rpc;
using Player = world.Player;
using Prime31;
using @global;
using daltezo.chat;

namespace UI
{

	public class SettingsController : MonoBehaviour
	{
		/// <summary>
		/// 3 * 24 * 60 * 60 = 259200 seconds.
		/// </summary>
		private const int NEWBIE_TIMEFRAME = (3 * 24 * 60 * 60);// 3 days
		
		private GameObject 					m_blurredBackBuffer 	= null;
		/// <summary>
		/// Set once by create and invoked from OnDestroy, which does not check it for null, so
		/// create must receive a real callback.
		/// </summary>
		private Callback 					m_onClosed 			= null;
		/// <summary>
		/// Name loaded from PlayerPrefs "name" in setupName and replaced after a successful rename;
		/// onRename uses it to reject an unchanged name.
		/// </summary>
		private string						m_currentName 		= null;
		/// <summary>
		/// Frame counter reset in Start and incremented by Update; only the value 2 triggers work.
		/// </summary>
		private int							m_updates			= 0;
		/// <summary>
		/// True while a rename or platform-link request is pending, so onRename returns early
		/// instead of sending a second request.
		/// </summary>
		private bool						m_busy				= false;
		private bool						m_gcActive			= false;
		
		public delegate void Callback();
		
		/// <summary>
		/// Instantiates the settings prefab, attaches this component and stores the close callback;
		/// setup waits for Unity to call Start on a later frame.
		/// </summary>
		public static SettingsController 	create(Callback onClosed) 
		{
			GameObject		go 		= NGUIUtils.Create("UI/Game/Settings");
			SettingsController 	
							c 		= go.AddComponent<SettingsController>();
			
			c.m_onClosed 			= onClosed;
			
			NGUIUtils.setTarget(go, go);
			UnityUtils.convertStrings(go);
			
			return c;
		}
		
		/// <summary>
		/// Renaming is allowed for a registered user or once the home player has finished the
		/// name-and-colour tutorial step; otherwise the rename button is disabled.
		/// </summary>
		private bool canChangeName()
		{
			if(CYTATEC.instance.isUserRegistered())
			{
				return true;
			}
			
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			if(player.TutorialData.isDone(TutorialData.EType.NameAndColor))
			{
				return true;
			}
			
			return false;
		}
		
		private void Start()
		{
			// Blurs what Camera.main renders behind the panel; the handle is released in OnDestroy
			// unless the application is quitting.
			m_blurredBackBuffer 	= BlurredBackBufferDeferred.Create(null, new Camera[] { Camera.main });

			// I don't know why but either the main tutorial outline or these guys didn't appear 
			// properly in the settings background. This fixed it.
			var go = GameObject.Find("TutorialObjectives");
			if(go != null)
			{
				m_blurredBackBuffer.GetComponent<BlurredBackBufferDeferred>().AddToDisabledList(go);
			}
			
			NGUIUtils.setClick(gameObject, "Button Close", onClose);
			
			NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("ui", "settingsTitle"));
			
			setupName();
			setupUserID();
			setupGoogle();
			setupGameCenter();
			setupFacebook();
			setupMap();
			setupAudio();
			setupSocial();
			setupAccountTransfer();
			
			
			// Asks NGUI to re-lay out the table now that the setup calls have shown or hidden
			// sections.
			UITable table = UnityUtils.getTransform(gameObject, "Table").gameObject.GetComponent<UITable>();
			table.repositionNow = true;
			
			m_updates = 0;
			// The back button now closes this screen; OnDestroy puts the default handler back.
			ProcessManager.setOnBack(onBackButton);
		}
		
		/// <summary>
		/// On the second frame after Start, the account scroll view is reset. The counter keeps
		/// growing afterwards, so the reset runs only once, after the table reposition requested in
		/// Start has had a frame to apply.
		/// </summary>
		private void Update()
		{
			m_updates++;
			
			if(m_updates == 2)
			{
				Transform	transform	= UnityUtils.getTransform(gameObject, "Account Settings");
				transform				= UnityUtils.getTransform(transform.gameObject, "Scroll View");
				
				UIScrollView	view	= transform.GetComponent<UIScrollView>();
				
				view.ResetPosition();
			}
		}
		
		/// <summary>
		/// Cleanup is skipped during application quit. In every other case the backdrop is
		/// disposed, the default back handler is restored and the close callback fires exactly once
		/// before it is cleared.
		/// </summary>
		private void OnDestroy()
		{
			if(!ProcessManager.ApplicationQuitting)
			{
				BlurredBackBufferDeferred.Dispose(m_blurredBackBuffer);
				m_blurredBackBuffer 	= null;
				ProcessManager.setOnBack(ProcessManager.DefaultOnBack);
				m_onClosed();
				m_onClosed	= null;
			}
		}
		
		/// <summary>
		/// Shows the stored name and sets up the rename input and button. When canChangeName is
		/// false, the button under "Username" loses its collider and icon so it can't be tapped,
		/// and no click handler is wired.
		/// </summary>
		private void setupName()
		{
			Transform	transformSettings	= UnityUtils.getTransform(gameObject, "Username Settings");
			Transform	transform			= UnityUtils.getTransform(gameObject, "Username");

			m_currentName	= PlayerPrefs.GetString("name");
				
			NGUIUtils.setLabel(transform.gameObject, "Label Header", Localizer.lookup("ui", "settingsNameLabel"));
			NGUIUtils.setLabel(transform.gameObject, "Label Name", m_currentName);
			
			if(!canChangeName()) {
				transform = UnityUtils.getTransform(transform.gameObject, "Button");
				transform.collider.enabled = false;
				transform = UnityUtils.getTransform(transform.gameObject, "Sprite Icon");
				transform.gameObject.SetActive(false);
			}
			else
			{
				NGUIUtils.setClick(transformSettings.gameObject, "Button", onRename);
			}
			
			NGUIUtils.setLabel(transformSettings.gameObject, "Label Title", Localizer.lookup("ui", "settingsNameTitle"));
			
			transform		= UnityUtils.getTransform(transformSettings.gameObject, "Label Name");
			UIInput input	= transform.GetComponent<UIInput>();
			input.defaultText	= m_currentName;
			input.hideInput		= false;
			// Input length is capped at the same MaxNameLength that onRename checks again before
			// sending.
			input.characterLimit		= settings.Settings.MaxNameLength;
			
			transform		= UnityUtils.getTransform(transformSettings.gameObject, "Button");
			NGUIUtils.setLabel(transform.gameObject, "Label Header", Localizer.lookup("ui", "settingsRenameLabel"));
			// Shows the rename price; onRename builds its cost array from this same RenameCost
			// value.
			NGUIUtils.setLabel(transform.gameObject, "Label Cost", settings.Settings.RenameCost.ToString());
		}

		private void setupUserID()
		{
			Transform	transform			= UnityUtils.getTransform(gameObject, "UserID");
			
			NGUIUtils.setLabel(transform.gameObject, "Label Header", Localizer.lookup("ui", "settingsUserIdLabel"));
			NGUIUtils.setLabel(transform.gameObject, "Label", CYTATEC.instance.getUserId().ToString());
		}

		private void setupMap()
		{
			Transform	transform		= UnityUtils.getTransform(gameObject, "Map");
			NGUIUtils.setClick(transform.gameObject, "Button", onMapClicked);
			
			transform		= UnityUtils.getTransform(transform.gameObject, "Button");
			
			NGUIUtils.setLabel(transform.gameObject, "Label", Localizer.lookup("ui", "settingsMapLabel"));
		}

		/// <summary>
		/// The Game Center section is only hidden; none of its controls are wired.
		/// </summary>
		private void setupGameCenter()
		{
			Transform	transform		= UnityUtils.getTransform(gameObject, "GameCenter");
			
			transform.gameObject.SetActive(false);
			return;
		}

		/// <summary>
		/// Hides the Google switch and drives sign-in and sign-out through one button. The
		/// achievements and leaderboards group (GPlay) is shown only while Play Games is signed in,
		/// so the table is repositioned after its visibility changes.
		/// </summary>
		private void setupGoogle()
		{
			Transform	transform		= UnityUtils.getTransform(gameObject, "Google");
			Transform 	tFriends 		= UnityUtils.getTransform(gameObject, "GPlay");
			
			Transform	toggle			= UnityUtils.getTransform(transform.gameObject, "Switch");
			toggle.gameObject.SetActive(false);

			NGUIUtils.setClick(transform.gameObject, "Button", onPlatformLink);
			
			// The button label follows the stored linked state, not the live sign-in state used
			// for GPlay below.
			toggleGoogle(Platform.PlayGameServicesManager.linked);


			NGUIUtils.setClick(tFriends.gameObject, "Button Achievements", Platform.Achievements.show);
			NGUIUtils.setClick(tFriends.gameObject, "Button Leaderboards", Platform.LeaderboardsManager.show);

			Transform 	acheivements 	= UnityUtils.getTransform(tFriends.gameObject, "Button Achievements");

			Transform 	leaderboards 	= UnityUtils.getTransform(tFriends.gameObject, "Button Leaderboards");

			transform 	= UnityUtils.getTransform(gameObject, "GPlay");
			transform.gameObject.SetActive(PlayGameServices.isSignedIn());

			UITable table = UnityUtils.getTransform(gameObject, "Table").gameObject.GetComponent<UITable>();
			table.repositionNow = true;
		}
		
		private void setupFacebook()
		{
			Transform	transform		= UnityUtils.getTransform(gameObject, "Facebook");
			
			transform.gameObject.SetActive(false);
			return;
		}
		
		/// <summary>
		/// The music slider saves and applies on every change, so volume updates while dragging;
		/// the SFX slider saves only when a drag ends.
		/// </summary>
		private void setupAudio()
		{
			Transform	transform		= UnityUtils.getTransform(gameObject, "Music");
			NGUIUtils.setLabel(transform.gameObject, "Label", Localizer.lookup("ui", "settingsMusic"));
			
			UISlider	slider			= transform.GetComponentInChildren<UISlider>();
			slider.value				= Options.MusicVolume;
			EventDelegate.Add(slider.onChange, onMusicVolume);
			
			transform		= UnityUtils.getTransform(gameObject, "SFX");
			NGUIUtils.setLabel(transform.gameObject, "Label", Localizer.lookup("ui", "settingsSfx"));
			
			slider						= transform.GetComponentInChildren<UISlider>();
			slider.value				= Options.SFXVolume;
			slider.onDragFinished		+= onSFXVolume;
		}
		
		private void setupSocial()
		{
			Transform	transform		= UnityUtils.getTransform(gameObject, "Support");
			NGUIUtils.setLabel(transform.gameObject, "Label", Localizer.lookup("ui", "settingsSupportButtonLabel"));
			NGUIUtils.setClick(transform.gameObject, "Button", onTechnicalSupportClicked);
			
			transform		= UnityUtils.getTransform(gameObject, "Community");
			NGUIUtils.setLabel(transform.gameObject, "Label", Localizer.lookup("ui", "settingsCommunityButtonLabel"));
			NGUIUtils.setClick(transform.gameObject, "Button", onCommunityClicked);

			transform		= UnityUtils.getTransform(gameObject, "Forum");
			NGUIUtils.setLabel(transform.gameObject, "Label", Localizer.lookup("ui", "settingsForumButtonLabel"));
			NGUIUtils.setClick(transform.gameObject, "Button", onForumClicked);

			transform		= UnityUtils.getTransform(gameObject, "Privacy");
			NGUIUtils.setLabel(transform.gameObject, "Label", Localizer.lookup("ui", "settingsPrivacyButtonLabel"));
			NGUIUtils.setClick(transform.gameObject, "Button", onPrivacyClicked);
		}
		
		/// <summary>
		/// Reads and writes the text of the rename input, so onRenameSuccess can write back the
		/// name the server returned.
		/// </summary>
		public string	newName
		{
			get
			{
				Transform		transform	= UnityUtils.getTransform(gameObject, "Username Settings");
				transform					= UnityUtils.getTransform(transform.gameObject, "Username");
				transform					= UnityUtils.getTransform(transform.gameObject, "Label Name");
				UIInput			input		= transform.GetComponent<UIInput>();
				return input.value;
			}
			set
			{
				Transform		transform	= UnityUtils.getTransform(gameObject, "Username Settings");
				transform					= UnityUtils.getTransform(transform.gameObject, "Username");
				transform					= UnityUtils.getTransform(transform.gameObject, "Label Name");
				UIInput			input		= transform.GetComponent<UIInput>();
				input.value 				= value;
			}
		}
		
		private bool	busy
		{
			get
			{
				return m_busy;
			}
			set
			{
				m_busy 	= value;
			}
		}
		
		/// <summary>
		/// Rejects empty or whitespace-only names (for example "   " trims to length 0), names
		/// longer than MaxNameLength by raw length, and names equal to the current one, each with
		/// an alert. A valid name leads to a Yes/No confirmation if the player can afford it, or to
		/// the resource purchase screen otherwise.
		/// </summary>
		public void onRename()
		{
			if(busy) return;
			
			// Prepare name
			name	= newName;
			
			// Check client constraints
			if(name == null || name.Trim().Length == 0)
			{
				alert(Localizer.lookup("notices", "nameEntryEmptyError"));
				return;
			}
			else if(name.Length > settings.Settings.MaxNameLength)
			{
				alert(Localizer.lookup("notices", "nameEntryLengthError", Localizer.sub("length", settings.Settings.MaxNameLength.ToString())));
				return;
			}
			// Check for difference
			else if(null != m_currentName && name == m_currentName)
			{
				alert(Localizer.lookup("notices", "nameEntryNoDifference"));
				return;
			}
			
			// Check for cash, prompt for update
			int[]			cost	= new int[] { 0, 0, settings.Settings.RenameCost };
			// The cost array has RenameCost in its third slot and zeros elsewhere; with a
			// RenameCost of 50 it is {0, 0, 50}. It is only checked here, and spent in
			// onRenameSuccess.
			Player			player	= Player.getPlayer(UserSerialization.ELocation.Home);
			if(Player.EBuyResult.Success == player.canBuy(cost))
			{
				Dictionary<string, string>
								sub 	= new Dictionary<string, string>();
				        		sub.Add("cost", settings.Settings.RenameCost.ToString());
				        		sub.Add("name", name);
				
				PopupLayer		popup	= new PopupLayer(Localizer.lookup("notices", "settingsRenamePrompt", sub), 
										PopupLayer.EType.YesNo, 
										onRenameConfirm);
				popup.Header			= Localizer.lookup("ui", "genericPopupHeader");
				popup.Icon				= "ic_Settings";
				popup.AdditionalCameras.Add(NGUIUtils.UiCam);
				
				LayerManager.Current.addLayer(popup);
			}
			else
			{
				// A successful purchase calls onPurchasedResources, which runs onRename again, so
				// every check and the affordability test repeat.
				world.ui.PurchaseResourcesController.Create(cost, 
					null, 
					onPurchasedResources, 
					null, 
					"rename", 
					gameObject);
			}
		}
		
		/// <summary>
		/// Only Yes sends the request; busy stays true until a success or failure callback runs.
		/// </summary>
		private void onRenameConfirm(PopupLayer.EResult result, object obj)
		{
			if(result == PopupLayer.EResult.Yes)
			{
				busy	= true;
				
				// Sends the live input value, not a copy taken when the prompt opened.
				ResponsePromise	promise	= User.rename(newName);
				promise.onSuccess		= onRenameSuccess;
				promise.onFailure		= onRenameFailure;
			}
		}
		
		/// <summary>
		/// Resources are spent locally only after the server accepts the rename. If spending fails,
		/// the name, prefs and listeners are not updated, but chat still reconnects and the screen
		/// closes.
		/// </summary>
		private void		onRenameSuccess(object data)
		{
			// Deduct the cost
			int[]			cost	= new int[] { 0, 0, settings.Settings.RenameCost };
			Player			player	= Player.getPlayer(UserSerialization.ELocation.Home);
			if(Player.EBuyResult.Success == player.spend(cost, Player.EUpdateResourcesContext.Rename))
			{
				// Update name. use server response instead of user input. server name could modify input
				var response	= data as Dictionary<string, object>;
				// Assumes the response is a dictionary with a "name" key; a missing key throws
				// here.
				newName			= response["name"] as string;
				
				PlayerPrefs.SetString("name", newName);
				m_currentName	= newName;
				
				// Send callback
				if(UIDispatcher.Instance.OnNameChanged != null)
					UIDispatcher.Instance.OnNameChanged();
			}

			// Chat reconnects with the current user name and session token whether or not the
			// local spend succeeded.
			ChatController.Instance.ChatConfig.UserName = CYTATEC.instance.getUserName();
			ChatController.Instance.ChatConfig.Password = CYTATEC.instance.getSessionToken();
			ChatController.Instance.Reconnect();

			// Return to view
			busy	= false;
			onClose();
		}
		
		/// <summary>
		/// Clears busy first so the player can retry; any code other than the two listed falls back
		/// to the generic error.
		/// </summary>
		private void		onRenameFailure(int code)
		{
			busy	= false;
			
			if(code == 207)	// Name in Use
			{
				alert(Localizer.lookup("notices", "nameEntryInUseError"));
			}
			else if(code == 210)	// Name invalid?
			{
				alert(Localizer.lookup("notices", "nameEntryLengthError", Localizer.sub("length", settings.Settings.MaxNameLength.ToString())));
			}
			else	// Generic Failure
			{
				alert(Localizer.lookup("notices", "nameEntryError"));
			}
		}
		
		/// <summary>
		/// A cancelled or failed purchase leaves the screen as it was, with nothing sent.
		/// </summary>
		private void		onPurchasedResources(world.ui.PurchaseResourcesController.EResult result, object data)
		{
			if(result == world.ui.PurchaseResourcesController.EResult.Success)
			{
				// continue as normal
				onRename();
			}
		}
		
		/// <summary>
		/// Works as a toggle: a signed-in player is signed out and GPlay is hidden. Otherwise
		/// platform init starts, and linking continues in onPlatformInitComplete or stops in
		/// onPlatformInitFailure.
		/// </summary>
		private void		onPlatformLink()
		{
			if(PlayGameServices.isSignedIn())
			{
				Platform.PlayGameServicesManager.signOut();
				
				toggleGoogle(false);

				Transform 	tFriends 		= UnityUtils.getTransform(gameObject, "GPlay");
				tFriends.gameObject.SetActive(false);

				UITable table = UnityUtils.getTransform(gameObject, "Table").gameObject.GetComponent<UITable>();
				table.repositionNow = true;
			}
			else
			{
				Platform.PlayGameServicesManager.init(onPlatformInitComplete, 
													  onPlatformInitFailure, 
													  true);
			}
		}
		
		private void		onPlatformInitComplete()
		{
			// A login on either Game Center or Play Games counts; GPlay is shown before the server
			// link request has answered.
			if(Platform.GameCenterManager.loggedIn || Platform.PlayGameServicesManager.loggedIn)
			{
				busy	= true;

				Transform 	tFriends 		= UnityUtils.getTransform(gameObject, "GPlay");
				tFriends.gameObject.SetActive(true);

				UITable table = UnityUtils.getTransform(gameObject, "Table").gameObject.GetComponent<UITable>();
				table.repositionNow = true;
				
				ResponsePromise	promise	= User.link();
				promise.onSuccess		= onPlatformLinkSuccess;
				promise.onFailure		= onPlatformLinkFailure;
			}
			else
			{
				toggleGoogle(false);
			}
		}
		
		private void		onPlatformInitFailure(string message)
		{
			string key = "gPlayError";
			
			string		reason	= Localizer.lookup("notices", key);
			alert(reason);
			
			toggleGoogle(false);
		}
		
		private void		onPlatformLinkSuccess(object data)
		{
			busy	= false;
			
			bool updateUid 	= false;
			// The platform manager decides from the server data whether linking took effect. Only
			// true switches the label to sign-out, loads friends and closes settings.
			updateUid = Platform.PlayGameServicesManager.linkSuccess(data);

			if(updateUid)
			{
				toggleGoogle(true);
				Platform.PlayGameServicesManager.loadFriends(null);
				onClose();
				return;
			}
			
			toggleGoogle(false);
		}
		
		private void		onPlatformLinkFailure(int code)
		{
			busy	= false;
			
			toggleGoogle(false);
			
			// handle failure
			string key = "gPlayError";
			
			string		reason	= Localizer.lookup("notices", key);
			alert(reason);
		}
		
		/// <summary>
		/// The tween plays only when the state actually changes, so repeated calls with the same
		/// value don't animate twice. The switch is enabled only while inactive.
		/// </summary>
		private void		toggleGameCenter(bool active)
		{
			Transform	transform		= UnityUtils.getTransform(gameObject, "GameCenter");
			
			NGUIUtils.setEnabled(transform.gameObject, "Switch", !active);
			
			if(m_gcActive != active)
			{
				UIPlayTween	tween			= transform.GetComponentInChildren<UIPlayTween>();
				tween.Play(true);
			}
			
			m_gcActive						= active;
			
			gameCenterEnable(active);
		}
		
		/// <summary>
		/// Despite the parameter name, true activates the "Disabled" child and false hides it.
		/// </summary>
		private void		gameCenterEnable(bool disable)
		{
			Transform	transform		= UnityUtils.getTransform(gameObject, "GameCenter");
			
			transform					= UnityUtils.getTransform(transform.gameObject, "Disabled");
			transform.gameObject.SetActive(disable);
		}
		
		/// <summary>
		/// Changes only the button label text; sign-in state and GPlay visibility are handled by
		/// the callers.
		/// </summary>
		private void		toggleGoogle(bool active)
		{
			Transform	transform		= UnityUtils.getTransform(gameObject, "Google");
			Transform	button			= UnityUtils.getTransform(transform.gameObject, "Button");
			
			if(active)
			{
				NGUIUtils.setLabel(button.gameObject, "Label", Localizer.lookup("ui", "settingsGoogleSignOut"));
			}
			else
			{
				NGUIUtils.setLabel(button.gameObject, "Label", Localizer.lookup("ui", "settingsGoogleSignIn"));
			}
		}
		
		public void onBackButton(object data)
		{
			onClose();
		}
		
		public void onClose()
		{
			Destroy(gameObject, 0.15f);
		}
		
		private void		alert(string message, string header = null)
		{
			// Dismissing the banner always clears busy, so after an error alert the user can retry
			// a rename or link.
			BannerLayer		layer		= new BannerLayer(message, delegate(PopupLayer.EResult result, object obj) 
			{ 
				busy	= false;
			});
			layer.AdditionalCameras.Add(NGUIUtils.UiCam);
			
			LayerManager.Current.addLayer(layer);
		}
		
		private void openFacebookPage(string fbid) {
			Application.OpenURL("http://facebook.com/" + fbid);
		}
		
		private void	onMusicVolume()
		{
			float 		volume 	= getSliderValue("Music");
			Options.SetOption("options_music", volume);
			
			AudioManager.Instance.updateMusicVolume();
		}
		
		private void	onSFXVolume()
		{
			float 		volume 	= getSliderValue("SFX");
			Options.SetOption("options_sfx", volume);
		}
		
		/// <summary>
		/// Finds the section by name and reads the first UISlider under it, the same lookup
		/// setupAudio used to initialise that slider.
		/// </summary>
		private float	getSliderValue(string name)
		{
			Transform	transform		= UnityUtils.getTransform(gameObject, name);
			UISlider	slider			= transform.GetComponentInChildren<UISlider>();
			return slider.value;
		}
		
		/// <summary>
		/// The settings object is only deactivated, not destroyed, so OnDestroy does not fire while
		/// the map menu is open.
		/// </summary>
		private void	onMapClicked()
		{
			// transform to map mode
			gameObject.SetActive(false);
			
			world.ui.MapMenuController.Create(onEditMapClosed);
		}
		
		/// <summary>
		/// Re-registers this screen's back handler so the back button closes settings again once
		/// the map menu has closed.
		/// </summary>
		private void onEditMapClosed()
		{
			ProcessManager.setOnBack(onBackButton);
			gameObject.SetActive(true);
		}
		
		private void onTechnicalSupportClicked()
		{
			Application.OpenURL(settings.Settings.SupportURL);
		}

		private void onCommunityClicked()
		{
			openFacebookPage(settings.Settings.CommunityFBID);
		}
		
		private void onForumClicked()
		{
			Application.OpenURL(settings.Settings.ForumsURL);
		}

		/// <summary>
		/// Static, so it can be called without a settings instance.
		/// </summary>
		public static void onPrivacyClicked()
		{
			Application.OpenURL(settings.Settings.PrivacyPolicyURL);
		}
		
		private void setupAccountTransfer()
		{
			NGUIUtils.setClick(gameObject, "Button Obtain", onTransferCode);
			
			Transform		transform		= UnityUtils.getTransform(gameObject, "Redeem");
			NGUIUtils.setClick(transform.gameObject, "Button", onTransferCodeRedeem);
		}

		/// <summary>
		/// Asks the server for a transfer code and shows it under "Obtain". A response that is not
		/// a dictionary, or has no non-empty "code", leaves the label unchanged.
		/// </summary>
		private void onTransferCode()
		{
			User.transfer().onSuccess = delegate(object response) 
			{
				if(response is Dictionary<string, object>) 
				{
					var dict	= response as Dictionary<string, object>;
					if(dict.ContainsKey("code"))
					{
						var	code	= dict["code"] as string;
						if(!string.IsNullOrEmpty(code))
						{
							Transform		transform		= UnityUtils.getTransform(gameObject, "Obtain");
							NGUIUtils.setLabel(transform.gameObject, "Label Code", code);
						}
					}
				}
			};
		}
		
		/// <summary>
		/// An empty input shows an alert. Otherwise the code is first looked up with the
		/// one-argument transfer call, which leads to a confirmation before any redeem.
		/// </summary>
		private void onTransferCodeRedeem()
		{
			Transform		transform		= UnityUtils.getTransform(gameObject, "Redeem");
			transform						= UnityUtils.getTransform(transform.gameObject, "Label Code");
			UIInput			input			= transform.GetComponent<UIInput>();
			string			code			= input.value;
			
			// lookup name
			if(!string.IsNullOrEmpty(code))
			{
				ResponsePromise	promise		= User.transfer(code);
				promise.onSuccess 			= onTransferCodeLookupSuccess;
				promise.onFailure			= onTransferCodeLookupFailure;
			}
			else
			{
				alert(Localizer.lookup("ui", "transfer_empty"));
			}
		}

		/// <summary>
		/// A response without "id" or with an id of 0 or less does nothing. The id must parse as an
		/// int, and "name" must be present, or these lines throw.
		/// </summary>
		private void onTransferCodeLookupSuccess(object data)
		{
			if(data != null && data is Dictionary<string, object>)
			{
				var response	= data as Dictionary<string, object>;
				if(response.ContainsKey("id"))
				{
					int userId		= int.Parse(response["id"].ToString());
					string name		= response["name"].ToString();
				
					if(userId > 0)
					{
						PopupLayer	prompt	= new PopupLayer(Localizer.lookup("ui", "transfer_confirm", Localizer.sub("transfer_player_name", name)), PopupLayer.EType.YesNo, 
							delegate(PopupLayer.EResult result, object obj) 
							{ 
								// On Yes the input is read again, so the code redeemed is whatever
								// the field holds now, sent with the stored password. Any other
								// answer closes settings.
								if(result == PopupLayer.EResult.Yes)
								{
									Transform		transform		= UnityUtils.getTransform(gameObject, "Redeem");
									transform						= UnityUtils.getTransform(transform.gameObject, "Label Code");
									UIInput			input			= transform.GetComponent<UIInput>();
									string			code			= input.value;
									string			password		= PlayerPrefs.GetString("password");
								
									// redeem code
									if(!string.IsNullOrEmpty(code))
									{
										ResponsePromise	redeem		= User.transfer(code, true, password);
										redeem.onSuccess 			= onTransferCodeRedeemSuccess;
										redeem.onFailure			= onTransferCodeRedeemFailure;
									}
									else
									{
										alert(Localizer.lookup("ui", "transfer_empty"));
									}
								}
								else
								{
									onClose();
								}
							});
						prompt.Header	= Localizer.lookup("ui", "genericPopupHeader");
						prompt.Icon		= "ic_DroneUnit";
						prompt.AdditionalCameras.Add(NGUIUtils.UiCam);
						
						LayerManager.Current.addLayer(prompt);
					}
				}
			}
		}
		
		private void onTransferCodeLookupFailure(int code)
		{
			alert(Localizer.lookup("ui", "transfer_error"));
		}
		
		/// <summary>
		/// A "collision" value picks the alert key by suffix: a value of 2 selects
		/// "transfer_collision_2", with the account name filled in. Otherwise a positive id is
		/// stored as the new "uid" before the game restarts.
		/// </summary>
		private void onTransferCodeRedeemSuccess(object data)
		{
			if(data != null && data is Dictionary<string, object>)
			{
				var response	= data as Dictionary<string, object>;
				
				// password failure
				if(response.ContainsKey("collision"))
				{
					alert(Localizer.lookup("ui", "transfer_collision_" + response["collision"].ToString(), Localizer.sub("transfer_player_name", response["name"].ToString())));
				}
				// transfer ok, restart
				else if(response.ContainsKey("id"))
				{
					int userId		= int.Parse(response["id"].ToString());
					
					if(userId > 0)
					{
						PlayerPrefs.SetInt("uid", userId);
						
						// DestroyImmediate runs OnDestroy synchronously, so the backdrop is
						// released and the close callback fires before the restart begins.
						DestroyImmediate(gameObject);
						utils.Restart.Perform();
					}
				}
			}
		}
		
		private void onTransferCodeRedeemFailure(int code)
		{
			alert(Localizer.lookup("ui", "transfer_error"));
		}
	}
	
}
