/*
 * Shows the requirements, cost and unlocks for the player's next command rank and lets the player
 * buy it. UpgradeRankLayer creates the prefab, attaches UpgradeRankController and dampens music.
 * The controller fills its labels in Start and re-scores the rating factors whenever structures
 * are built or upgraded. Pressing buy leads to one of four outcomes: a locked popup, a failure
 * popup, a one-time active-challenge warning, or spending resources and sending the rank-upgrade
 * RPC. The m_fail and m_failMessage values set by updateRating decide the failure branch. Closing
 * destroys the object and passes m_success through OnClosed, so the layer can remove itself and
 * forward the result.
 */
using System.Collections.Generic;

using UnityEngine;

using Engine;

using net;
using rpc;
using settings;
using units;
using units.states;

using ui;
using metaMap;

namespace world.ui {
	public class UpgradeRankController : MonoBehaviour {
		/// <summary>
		/// Called by onClose without a null check, so it must be assigned before the screen closes;
		/// UpgradeRankLayer.init assigns it right after AddComponent.
		/// </summary>
		public UpgradeRankLayer.OnEvent OnClosed;

		/// <summary>
		/// One score per rating factor for the next rank. The i-th score drives the i-th child of
		/// "Task List".
		/// </summary>
		private List<CommandRankSettings.RatingScore> m_ratingScores;
		
		private GameObject m_blurredBackBuffer;
		private UITexture m_characterTexture;
		/// <summary>
		/// Starts as the fail header, and each failing factor's text is appended on its own line.
		/// Shown by onPurchase when m_fail is set.
		/// </summary>
		private string m_failMessage;
		/// <summary>
		/// Set only after purchaseCommandRank spends successfully. It is reported through OnClosed.
		/// </summary>
		private bool m_success;
		private bool m_fail;
		/// <summary>
		/// Makes the active-challenge warning appear at most once per opening. A later buy press
		/// skips the challenge check.
		/// </summary>
		private bool m_doneChallengeMessage;

		/// <summary>
		/// Controls whether the buy button is shown. It is true above rank 1, after the given
		/// tutorial step is done, or when the tutorial asks for the rank-upgrade intro.
		/// </summary>
		public static bool allowPlayerToUpgradeCommandRank() {
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			return player.CommandRank > 1 || player.TutorialData.isDone(settings.Tutorial.eStep.MidCampaignQuestIntro_08)
				|| settings.Tutorial.shouldShowCommandRankUpgradeIntro();
		}
		
		/// <summary>
		/// Awake runs inside AddComponent, before Start, so the blurred background exists before
		/// any labels are filled. OnDestroy disposes it.
		/// </summary>
		private void Awake() {
			m_blurredBackBuffer = UI.BlurredBackBufferDeferred.Create();
			
			UI.BlurredBackBufferDeferred blurredBackBuffer = m_blurredBackBuffer.GetComponent<UI.BlurredBackBufferDeferred>();
			blurredBackBuffer.AddCamera(Camera.main);
			blurredBackBuffer.Position = 0f;
		}

		private void Start() {
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);

			utils.NGUIUtils.enableItemCamera(false, true);

			utils.NGUIUtils.setClick(gameObject, "Button Close", onClose);

			// The title shows the target rank, e.g. CommandRank 4 gives "5".
			utils.NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("ui", "upgradeCommandRankHeader", Localizer.sub("value", (player.CommandRank + 1).ToString())));

			m_doneChallengeMessage = false;

			string text;

			if (player.CommandRank == 1) {
				text = "commandRankUpgradeInfo_intro";
			} else {
				int noticesCount = 1;

				// Counts consecutive existing notice keys from 1, checking at most 9. If keys 1 to
				// 3 exist, the loop stops at 4 and Random.Range(1, 4) picks 1, 2 or 3, because the
				// int upper bound is exclusive.
				for (; noticesCount < 10; noticesCount++) {

					if (!Localizer.exists("notices", "commandRankUpgradeInfo" + noticesCount))
						break;
				}

				int textType = UnityEngine.Random.Range(1, noticesCount);
				text = "commandRankUpgradeInfo" + textType;
			}

			utils.NGUIUtils.setLabel(gameObject, "Label Subheader", Localizer.lookup("notices", text));

			utils.NGUIUtils.setClick(gameObject, "Button", onPurchase, true);

			// Keeps the factor rows current while the screen is open, for example after a building
			// upgrade finishes. Both handlers are removed in OnDestroy.
			StateDispatcher.instance.OnUpgraded += onStructuresChanged;
			StateDispatcher.instance.OnBuilt += onStructuresChanged;
			
			utils.UnityUtils.convertStrings(gameObject);
			
			// updateRating must run before any buy press, because onPurchase reads m_fail and
			// m_failMessage.
			updateRating();
			updateCostButtons();
			addItems();

			// Routes the back button here; onClose restores the default handler.
			Engine.ProcessManager.setOnBack(onBack);
		}

		private void onBack(object data) {
			if (utils.NGUIUtils.TUTORIAL_SINGULAR != null)
				ProcessManager.DefaultOnBack(null);
			else
				onClose();
		}

		private void Update() {
			
			// The character material is applied asynchronously in onMaterialLoaded. Until then
			// m_characterTexture is null and the shader time is not driven.
			if (m_characterTexture != null && m_characterTexture.drawCall != null) {
				m_characterTexture.drawCall.dynamicMaterial.SetFloat("Time", Time.fixedTime);
			}

			// Raised every frame while the screen exists, not just once.
			if (UI.UIDispatcher.Instance.OnCommandRankScreenOpen != null)
				UI.UIDispatcher.Instance.OnCommandRankScreenOpen();
		}

		private void OnDestroy() {

			utils.NGUIUtils.enableItemCamera(false, false);

			UI.BlurredBackBufferDeferred.Dispose(m_blurredBackBuffer);
			m_blurredBackBuffer = null;

			StateDispatcher.instance.OnUpgraded -= onStructuresChanged;
			StateDispatcher.instance.OnBuilt -= onStructuresChanged;
		}

		/// <summary>
		/// Ignores the structure id and data and simply re-scores every factor.
		/// </summary>
		private void onStructuresChanged(int id, object data) {
			updateRating();
		}

		private void updateRating() {
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);

            // Both flags are reset on every re-score, so a factor that has stopped failing no
            // longer blocks the purchase.
            m_success = false;
            m_fail = false;
            // Values are calculated for the current rank before the next rank's rating is
            // requested.
            BalanceSettings.calculateRankValues(player.CommandRank);

			Transform container = utils.UnityUtils.getTransform(gameObject, "Task List");

            RankRatingData rankRatingData = new RankRatingData();
			// Besides the scores, this fills rankRatingData.Failures and Suggestions, keyed by the
			// same score objects.
			m_ratingScores = BalanceSettings.getRankRating(player.CommandRank + 1, ref rankRatingData);

			m_failMessage = Localizer.lookup("notices", "rankRatingFactorFailHeader");

			Color failColor = new Color(222f / 255, 51f / 255, 45f / 255);
			Color yellowColor = new Color(252f / 255, 130f / 255, 0f / 255);
			Color greenColor = new Color(37f / 255, 161f / 255, 76f / 255);
			
			int idx = 0;

            // "Task List" needs at least as many children as there are scores, and
            // BalanceSettings.CommandRank.Factors is indexed by the same idx.
            foreach (CommandRankSettings.RatingScore factorScore in m_ratingScores) {

				GameObject factorObject = container.GetChild(idx).gameObject;
				Transform showMe = utils.UnityUtils.getTransform(factorObject, "Sprite ShowMe");
				showMe.gameObject.SetActive(false);

				// At rank 1 every factor is drawn as full, so the bars show green and "Completed".
				if (player.CommandRank == 1)
					factorScore.ClientPercent = 1f;

				string message = string.Empty;

				// The row text is chosen in priority order: failure text, then suggestion, then
				// the score's own locale with the factor's localized name as "value".
				if (factorScore != null) {
					if (rankRatingData.Failures.ContainsKey(factorScore)) {
						m_fail = true;
						m_failMessage += "\n";
						m_failMessage += rankRatingData.Failures[factorScore];
						message = rankRatingData.Failures[factorScore];
					} else if (rankRatingData.Suggestions.ContainsKey(factorScore)) {
						message = rankRatingData.Suggestions[factorScore];
					} else {
						string itemName = BalanceSettings.CommandRank.Factors[idx].Locale;
						itemName = Localizer.lookup(itemName);
						
						if (!string.IsNullOrEmpty(factorScore.Locale))
							message = Localizer.lookup(factorScore.Locale, Localizer.sub("value", itemName));
					}
				}

				utils.NGUIUtils.setLabel(factorObject, "Label Header", message);

				UISlider slider = factorObject.GetComponentInChildren<UISlider>();
				slider.value = factorScore.ClientPercent;

				Transform foreground = utils.UnityUtils.getTransform(factorObject, "Foreground");
				UISprite sprite = foreground.GetComponent<UISprite>();
                // Failure takes precedence over completion, so a failed factor at 100% is still
                // red. Otherwise a full bar is green and a partial one yellow.
                sprite.color = factorScore.Fail ? failColor : factorScore.ClientPercent == 1 ? greenColor : yellowColor;
				
				Transform states = utils.UnityUtils.getTransform(factorObject, "States");
				// "Completed" appears for a full bar and "Pass" for a partial one that has not
				// failed. A failed partial factor shows neither.
				if (factorScore.ClientPercent == 1) {
					Transform completed = utils.UnityUtils.getTransform(states.gameObject, "Completed");
					completed.gameObject.SetActive(true);
                } else if(!factorScore.Fail) {
					Transform pass = utils.UnityUtils.getTransform(states.gameObject, "Pass");
					pass.gameObject.SetActive(true);
				}
				
				++idx;
			}
			
			// The commander hologram shows the fail material if any factor failed, otherwise the
			// pass material. Loading goes through the material cache callback.
			ResourceLoader.LoadData<Material> loadData = new ResourceLoader.LoadData<Material>();
			if (m_fail) {
				loadData.Url = "ftue:HologramCommander_01_Fail";
			} else {
				loadData.Url = "ftue:HologramCommander_01_Pass";
			}
			loadData.onAssetLoaded = onMaterialLoaded;
			utils.MaterialCache.getMaterial(loadData);
		}

		private void onMaterialLoaded(Material asset, object data) {
			m_characterTexture = utils.UnityUtils.getTransform(gameObject, "Sprite Colonel").GetComponent <UITexture>();
			m_characterTexture.material = asset;
		}

		/// <summary>
		/// The OnClosed handler runs before the object is actually destroyed, since Unity defers
		/// Destroy to the end of the frame.
		/// </summary>
		private void onClose() {
			Engine.ProcessManager.setOnBack(Engine.ProcessManager.DefaultOnBack);
			Destroy(gameObject);

			OnClosed(m_success);
		}

		/// <summary>
		/// Returns the cost array for the rank one above the current rank.
		/// </summary>
		private int[] getCost() {
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int currentCommandRank = player.CommandRank + 1;
			int[] cost = BalanceSettings.CommandRank.getCost(currentCommandRank);
			
			return cost;
		}
		
		/// <summary>
		/// Hides the buy button when allowPlayerToUpgradeCommandRank is false, so onPurchase can
		/// only be reached from it when allowed.
		/// </summary>
		private void updateCostButtons() {
			Transform button = utils.UnityUtils.getTransform(gameObject, "Button");

			if (allowPlayerToUpgradeCommandRank()) {
				button.gameObject.SetActive(true);
				int[] cost = getCost();
				utils.CostUtils.updatePurchaseButton(button.gameObject, cost, true);
			} else {
				button.gameObject.SetActive(false);
			}
		}

		private void onPurchase() {
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int targetCommandRank = player.CommandRank + 1;

			// For example, with CommandRankLock 10 a player at rank 9 targets 10 and gets the
			// locked popup.
			if (targetCommandRank >= Settings.CommandRankLock) {
				PopupLayer layer = new PopupLayer(Localizer.lookup("notices", "commandRankUpgradeLocked"), PopupLayer.EType.Ok);
				layer.Target = gameObject;
				layer.Header = Localizer.lookup("notices", "commandRankUpgradeLockedHeader");
				layer.Icon = "ic_CommandRank";
				layer.AdditionalCameras.Add(utils.NGUIUtils.UiCam);
				layer.AdditionalCameras.Add(utils.NGUIUtils.ItemCamera().camera);
				LayerManager.Current.addLayer(layer);
			} else if (m_fail) {
				PopupLayer layer = new PopupLayer(m_failMessage, PopupLayer.EType.Ok);
				layer.Target = gameObject;
				layer.Header = Localizer.lookup("notices", "commandRankUpgradeFail");
				layer.Icon = "ic_CommandRank";
				layer.AdditionalCameras.Add(utils.NGUIUtils.UiCam);
				LayerManager.Current.addLayer(layer);
			} else {
				MetaData metaData = MetaData.getMetaData(UserSerialization.ELocation.Home);
				// Skipped once the warning has been shown, so the next press goes straight to
				// purchaseCommandRank.
				settings.MetaMap.Challenge challenge = m_doneChallengeMessage ? null : metaData.commandRankInvalidatesActiveChallenge(targetCommandRank);
				if (challenge != null) {
					m_doneChallengeMessage = true;
					GenericPopupLayer layer = new GenericPopupLayer(Localizer.lookup("notices", "commandRankUpgradeActiveChallenge"),
						PopupLayer.EType.Purchase, onChallengeQuery, challenge);
					layer.Header = Localizer.lookup("notices", "commandRankUpgradeActiveChallengeHeader");
					// The buttons read No, Yes and Show Me. onChallengeQuery acts on Yes and on
					// the third result; any other result does nothing.
					layer.ButtonLabels = new string[3] { Localizer.lookup("ui", "no"), Localizer.lookup("ui", "yes"), Localizer.lookup("ui", "showMe") };
					layer.Icon = "ic_Map";
					layer.AdditionalCameras.Add(utils.NGUIUtils.UiCam);
					LayerManager.Current.addLayer(layer);
				} else {
					purchaseCommandRank();
				}
			}
		}
		
		/// <summary>
		/// "Show Me" sets the meta map's starting zone to the challenge's zone, closes this screen
		/// with m_success false, and then enters the meta map.
		/// </summary>
		private void onChallengeQuery(PopupLayer.EResult result, object data) {
			if (result == PopupLayer.EResult.Yes) {
				purchaseCommandRank();
			} else if (result == PopupLayer.EResult.Three) {
				settings.MetaMap.Challenge challenge = data as settings.MetaMap.Challenge;
				MetaData metaData = MetaData.getMetaData(UserSerialization.ELocation.Home);
				metaData.StartingZone = challenge.Zone;
				onClose();
				WorldInstance.enterMeta();
			}
		}

		/// <summary>
		/// Resources are spent locally first. Only on Success is the rank incremented and the RPC
		/// sent with the new rank and the remaining resources.
		/// </summary>
		private void purchaseCommandRank() {
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int[] cost = getCost();

            Player.EBuyResult result = player.spend(cost, Player.EUpdateResourcesContext.BuyCommandRank);

			if (result == Player.EBuyResult.Success) {
				// Incremented before the RPC and the notifications below, so each of them receives
				// the new rank.
				player.CommandRank++;

				ResponsePromise responsePromise = rpc.Player.upgrade_rank(player.CommandRank, player.resources());
				responsePromise.onSuccess = onUpgradeRankSuccess;

				// TD3: Marketing tracking
				utils.MATEventDOSTracking.TrackLateEngagement(player.CommandRank);

				player.RateGame.setPlayerRank(player.CommandRank);

				// TD3: Stats manager tracking
				utils.StatsManager.advance_command_rank(player.CommandRank);

				WorldDispatcher.commandRankUpdated();
				MechProgressController.CommandRank = player.CommandRank;

				// Runs only on the exact rank that unlocks alliances, not on later ranks.
				if (player.CommandRank == Settings.AllianceUnlockCR) {
					UI.PlayerInfoUI.updateAllianceButtons();
				}
				
				ClientSettings.dispatchReminderNotifications(player.CommandRank);
				
				m_success = true;
                onClose();
			} else if (result == Player.EBuyResult.NoCash) {
				// On NoCash this opens the resource purchase flow. Any other buy result does
				// nothing.
				PurchaseResourcesController.Create(cost, "notices:upgradeRank_noCash", onPurchaseResourcesClosed, null, "commandRankUpgrade", gameObject, new List<Camera>() { utils.NGUIUtils.UiCam });
			}
		}

		/// <summary>
		/// After resources are bought, the button cost is refreshed and onPurchase runs again, so
		/// the lock, fail and challenge checks are repeated.
		/// </summary>
		private void onPurchaseResourcesClosed(PurchaseResourcesController.EResult result, object data) {
			if (result == PurchaseResourcesController.EResult.Success) {
				updateCostButtons();
				onPurchase();
			}
		}

		/// <summary>
		/// A visible item uses either Template, drawn as a 3D object, or Icon, drawn as a sprite
		/// for powers.
		/// </summary>
		private class VisibleItem {
			public ObjectTemplate ObjectTemplate;
			public string Name;
			public string Template;
            public string Icon;
			public float Scale;
			public bool SetPristine;
		}
		private void addItems() {
			Transform table = utils.UnityUtils.getTransform(gameObject, "Table");
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			// DevOnly templates and powers are listed only when getEnvironment returns 1.
			bool devClient = CYTATEC.instance.getEnvironment() == 1;
			int currentCommandRank = player.CommandRank + 1;

			List<VisibleItem> visibleItemTemplates = new List<VisibleItem>();

			foreach (KeyValuePair<string, ObjectTemplate> item in ObjectTemplate.Templates) {
				if (item.Value.RequiredCommandRank == currentCommandRank) {
					if (item.Value.DevOnly && !devClient) continue;
					// Templates with a CollectionMultiplier are skipped, as are those for which
					// getTemplateDisplayName returns null.
					if (item.Value.CollectionMultiplier != null) continue;

					string name = string.Empty;
					bool setToPristine = false;
                    string objectTemplate = ObjectTemplate.getTemplateDisplayName(item.Value, ref name, ref setToPristine);
					if (objectTemplate == null) continue;

					VisibleItem newItem = new VisibleItem();
					newItem.ObjectTemplate = item.Value;
					newItem.Name = name;
					newItem.Template = objectTemplate;
					newItem.Scale = item.Value.DisplayScale;
					newItem.SetPristine = setToPristine;
					
					visibleItemTemplates.Add(newItem);
				}
			}

			foreach (KeyValuePair<string, PowerTemplate> item in PowerTemplate.PowerTemplates) {
				if (item.Value.RequiredCommandRank == currentCommandRank) {
					if (item.Value.DevOnly && !devClient) continue;

					VisibleItem newItem = new VisibleItem();
					newItem.Name = item.Value.Name;
					newItem.Icon = item.Value.Icon;

					visibleItemTemplates.Add(newItem);
				}
			}

			// Clones the first row until there are enough rows, e.g. 5 items and 2 rows gives 3
			// copies. The table must start with at least one row, and extra rows are never
			// removed.
			int createItems = visibleItemTemplates.Count - table.transform.childCount;
			for (; createItems > 0; --createItems) {
				utils.UnityUtils.copy(table.transform.GetChild(0).gameObject);
			}

			UITable unityTable = table.GetComponent<UITable>();
			unityTable.Reposition();

			int currentItemIdx = 0;
			// The display size is DisplayScale times this, e.g. 1.5 gives 0.9.
			float defaultScale = 0.6f;
			
			foreach (VisibleItem item in visibleItemTemplates) {
				GameObject newItemObject = table.transform.GetChild(currentItemIdx).gameObject;
				++currentItemIdx;

				if (item.Template != null) {
					GameObject displayItemObject = utils.UnityUtils.createDisplayObject(newItemObject.transform, item.Template, item.Scale * defaultScale);

					if (item.SetPristine) {
						utils.UnityUtils.setMode(displayItemObject, "Pristine");
						CommandShipModule.addShipToObject(displayItemObject, item.ObjectTemplate);

						utils.UnityUtils.playAnimation(displayItemObject, "BuildMenu", false);
					}

					utils.UnityUtils.SetLayer(displayItemObject, utils.NGUIUtils.LAYER_UI_OBJECT);
					displayItemObject.transform.position = Vector3.zero;
					displayItemObject.transform.localPosition = new Vector3(0f, -20f, 20f);
					displayItemObject.transform.localRotation = Quaternion.Euler(20f, -135f, 15f);

					// Shows the template's current level from the upgrade matrix on the display
					// object.
					int level = UpgradeMatrix.getLevel(item.ObjectTemplate.Id);
					utils.UnityUtils.setNumber(displayItemObject, level);
				} else if (item.Icon != null) {
					
					Transform skillImage = utils.UnityUtils.getTransform(newItemObject, "Sprite Icon");
					skillImage.gameObject.SetActive(true);
					UISprite skillMenuIcon = skillImage.GetComponent<UISprite>();
					skillMenuIcon.spriteName = item.Icon;
				}
				utils.NGUIUtils.setLabel(newItemObject, "Label", item.Name);
			}
		}

		/////// service responses

		private void onUpgradeRankSuccess(object dataObj) {
			// Fetches the inbox only when the dispatcher and an inbox listener exist and the
			// response is a dictionary with a nonzero "action". Achievements are reported in every
			// case.
			if (WorldDispatcher.instance != null && WorldDispatcher.instance.OnInboxUpdated != null && dataObj is Dictionary<string, object>) {
				Dictionary<string, object> data = dataObj as Dictionary<string, object>;
				if (data.ContainsKey("action")) {
					// int.Parse throws if "action" is not an integer string.
					int action = int.Parse(data["action"].ToString());
					if (action != 0) {
						ResponsePromise responsePromise = rpc.Transaction.inbox(-1, "cmes", null);
						responsePromise.onSuccess = OnInboxLoadSuccess;
					}
				}
			}
			
			Platform.Achievements.report();
		}

		private void OnInboxLoadSuccess(object inboxData) {
			WorldDispatcher.inboxUpdated(inboxData);
		}
	}
}

namespace world.ui {
	/// <summary>
	/// Wraps the command rank screen in a Layer and bridges its close result back to the caller.
	/// </summary>
	public class UpgradeRankLayer : Layer {
		public delegate void OnEvent(bool success);
		private OnEvent m_onComplete;
		
		/// <summary>
		/// Music is dampened as soon as the layer is constructed and restored in onPopupClosed.
		/// </summary>
		public UpgradeRankLayer(OnEvent onComplete) {
			m_onComplete = onComplete;
			
			Engine.audio.AudioManager.Instance.dampenMusic(true);
		}
		
		public override void init() {
			base.init();
			
			// AddComponent runs Awake immediately, but Start waits until the next frame, so
			// OnClosed is assigned before the controller fills its content.
			GameObject go = utils.NGUIUtils.Create("UI/Game/CommandRanks", 1);
			UpgradeRankController controller = go.AddComponent<UpgradeRankController>();
			controller.OnClosed = onPopupClosed;

			if (WorldDispatcher.instance.OnUpgradeCommandRankEntered != null)
				WorldDispatcher.instance.OnUpgradeCommandRankEntered();
		}

		/// <summary>
		/// Removes the layer and restores music before forwarding the result. m_onComplete is
		/// called without a null check, so the constructor argument must not be null.
		/// </summary>
		private void onPopupClosed(bool success) {
			LayerManager.Current.removeLayer(this);
			
			Engine.audio.AudioManager.Instance.undampenMusic();
			
			m_onComplete(success);
		}
	}
}
