/*
 * Builds a dialog that lets the home player pay Settings.RemapCost to switch to another map, with
 * one table row for each map template whose index is not in Creator.BotOnlyIndices. Create
 * attaches the controller and stores the close callback. Start wires the buttons and builds the
 * rows, each a nested Map that reports its template index to clicked, or -1 for the current map.
 * The switch button runs an affordability check, then a confirmation popup, then spends the cost,
 * sends the switch RPC and restarts on success. m_waitingForResult blocks closing and re-switching
 * while the RPC is pending, and m_restarting makes OnDestroy skip the close callback.
 */
using System.Collections.Generic;
using Scripts.tutorial;
using UnityEngine;
using utils;
using rpc;
using settings;

namespace world.ui {
	public class MapMenuController : MonoBehaviour {
		public delegate void OnEvent ();

		GameObject m_blurredBackBuffer;
		UI.PlayerHud m_playerHud;
		OnEvent m_onClosed;
		UIButton m_button;
		GameObject m_loading;
		int m_index;
		bool m_waitingForResult;
		bool m_restarting;

		/// <summary>
		/// The callback is stored right after AddComponent, before Unity runs Start. It must not be
		/// null, because OnDestroy invokes it whenever the menu closes without a restart.
		/// </summary>
		public static void Create (OnEvent onClosed) {
			GameObject go = NGUIUtils.Create("UI/Game/Maps", 1);
			MapMenuController controller = go.AddComponent<MapMenuController>();
			controller.m_onClosed = onClosed;
		}

		void Start () {
			useGUILayout = false;

			m_waitingForResult = false;

			// -1 means no map is chosen, so updateButton keeps the switch button disabled until a
			// row reports a non-negative index.
			m_index = -1;

			NGUIUtils.setClick(gameObject, "Button Close", onClose);
			NGUIUtils.setClick(gameObject, "Button", onSwitch);

			NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("ui", "mapswitch_header"));
			NGUIUtils.setLabel(gameObject, "Label Body", Localizer.lookup("ui", "mapswitch_body"));

			Transform table = UnityUtils.getTransform(gameObject, "Scroll View");
			table = UnityUtils.getTransform(table.gameObject, "Table");
			// The prefab table holds a single row, and the number of player-selectable maps
			// decides how many copies are needed. Example: 5 templates with indices 2 and 4
			// bot-only give 3 rows, so the loop below copies row 0 twice.
			var playerMaps = 0;
			for (int index = 0; index < TerrainTileTemplate.MapTemplates.Count; index++) {
				if (!Creator.BotOnlyIndices.Contains(index)) {
					playerMaps++;
				}
			}
			for (int index = 1; index < playerMaps; index++) {
				UnityUtils.copy(table.GetChild(0).gameObject);
			}
			// index walks every template, while tableIndex advances only for non-bot ones. Row N
			// therefore gets the N-th player map, and the childCount bound stops the loop if there
			// are fewer rows than maps.
			for (int index = 0, tableIndex = 0; 
				index < TerrainTileTemplate.MapTemplates.Count && tableIndex < table.childCount;
				++index) {
				if (!Creator.BotOnlyIndices.Contains(index)) {
					new Map(table.GetChild(tableIndex), index, this);
					++tableIndex;
				}
			}

			UITable uiTable = table.GetComponent<UITable>();
#pragma warning disable 618
			uiTable.repositionNow = true;
#pragma warning restore 618

			m_playerHud = new UI.PlayerHud(gameObject, false, false);

			// The blur starts from the main camera, and the UI camera is added next. OnDestroy
			// disposes this buffer unless the menu is closing for a restart.
			m_blurredBackBuffer = UI.BlurredBackBufferDeferred.Create(null, new Camera[] { Camera.main });
			var processor = m_blurredBackBuffer.GetComponent<UI.BlurredBackBufferDeferred>();
			processor.AddCamera(NGUIUtils.UiCam);
			
			Transform mceCost = UnityUtils.getTransform(gameObject, "Sprite Resource");
			UnityUtils.setButtonResourceIcon(mceCost.gameObject, EResource.Influence);
			var sprite = mceCost.GetComponent<UISprite>();
			// Only the 3D child icon is shown for the cost. The flat sprite is hidden, and the
			// icon is placed at local z -150.
			sprite.enabled = false;

			mceCost = UnityUtils.getTransform(mceCost.gameObject, "Icon3D");
			mceCost.localPosition = new Vector3(0.0f, 0.0f, -150.0f);

			Transform button = UnityUtils.getTransform(gameObject, "Button");
			NGUIUtils.setLabel(button.gameObject, "Label", Settings.RemapCost.ToString());
			m_button = button.GetComponent<UIButton>();

			Transform loading = UnityUtils.getTransform(gameObject, "Loading");
			m_loading = loading.gameObject;
			UnityUtils.SetLayer(m_loading, NGUIUtils.LAYER_FOREGROUND);

			updateButton();

			// Routes the device back action through onClose, so it obeys the same pending-RPC
			// guard as the close button.
			Engine.ProcessManager.onBack = onBackButton;
		}

		void onBackButton(object data) {
			onClose();
		}

		void Update () {
			m_playerHud.update(Time.deltaTime);
		}

		/// <summary>
		/// Once onSuccess has set m_restarting, the blur buffer is not disposed here and m_onClosed
		/// is not called. The HUD is disposed in either case.
		/// </summary>
		void OnDestroy() {
			if(!m_restarting) {
				UI.BlurredBackBufferDeferred.Dispose(m_blurredBackBuffer);
				m_onClosed();
			}
			m_blurredBackBuffer = null;
			m_playerHud.dispose();
			m_playerHud = null;
			m_loading = null;
		}

		void onClose () {
			// Closing is refused while a switch RPC is pending, so the menu stays up until
			// onSuccess restarts.
			if (!m_waitingForResult) {
				Destroy(gameObject);
			}
		}

		void clicked (int index) {
			m_index = index;
			updateButton();
		}

		void onSwitch () {
			// Does nothing when no map is selected, a switch is pending, or the selection is
			// already the player's map. If the cost cannot be paid, a resource purchase dialog
			// opens instead of the confirmation.
			if (m_index >= 0 && !m_waitingForResult) {
				var player = Player.getPlayer(UserSerialization.ELocation.Home);
				if (m_index != player.MapIndex) {
					int[] costs = CostUtils.createCosts(Settings.RemapCost);
					Player.EBuyResult result = player.canBuy(costs);
					if (result == Player.EBuyResult.Success) {
						buyRemap(m_index);
					} else {
						var cameras = new List<Camera>();
						cameras.Add(NGUIUtils.UiCam);
						PurchaseResourcesController.Create(costs, Localizer.lookup("notices", "generic_notEnoughInfluence"), null, null, null, null, cameras, null);
					}
				}
			}
		}

		void buyRemap (int index) {
			Engine.PopupLayer layer;
            // If StateDispatcher has any OnDestroyed handler, an Ok-only repair notice is shown
            // and no purchase follows. Otherwise a Yes/No popup passes the index as data to
            // onRemapQuery.
            if (units.states.StateDispatcher.instance.OnDestroyed != null)
            {
                layer = new Engine.PopupLayer(Localizer.lookup("notices", "remapNeedRepair"), Engine.PopupLayer.EType.Ok);
                layer.Header = Localizer.lookup("notices", "remapNeedRepairHeader");
                layer.Icon = "ic_Repair";
            }
            else
            {
                layer = new Engine.PopupLayer(Localizer.lookup("notices", "remapBody"), Engine.PopupLayer.EType.YesNo, onRemapQuery, index);
                layer.Header = Localizer.lookup("notices", "remapHeader");
                layer.Icon = "ic_Alert";
            }
			
			layer.AdditionalCameras.Add(NGUIUtils.UiCam);
			Engine.LayerManager.Current.addLayer(layer);
		}

		/// <summary>
		/// The cost is rebuilt and spent only after the player answers Yes, and a failed spend
		/// leaves the menu unchanged. On success the loading overlay appears and the menu locks;
		/// only a success handler is attached to the promise.
		/// </summary>
		void onRemapQuery (Engine.PopupLayer.EResult result, object data) {
			if (result == Engine.PopupLayer.EResult.Yes) {
				int index = (int)data;
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				var costs = CostUtils.createCosts(Settings.RemapCost);
				Player.EBuyResult purchaseResult = player.spend(costs, Player.EUpdateResourcesContext.Remap);
				if (purchaseResult == Player.EBuyResult.Success) {
					m_waitingForResult = true;
					m_loading.SetActive(true);
					var promise = rpc.Player.switch_map(index, player.resources());
					promise.onSuccess = onSuccess;
				}
			}
		}

		void onSuccess (object data) {
			m_waitingForResult = false;
			// Set before Restart.Perform, so that if the restart destroys this object, OnDestroy
			// skips the blur disposal and the close callback.
			m_restarting = true;
			Restart.Perform();
		}

		void updateButton () {
			// The button should be enabled when we've selected a new map
			m_button.isEnabled = m_index >= 0;
		}

		/// <summary>
		/// One table row. The current map's row calls onSelf, which reports -1 and disables the
		/// switch button; every other row reports its own template index.
		/// </summary>
		class Map {
			MapMenuController m_controller;
			int m_index;

			public Map (Transform parent, int index, MapMenuController controller) {
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				bool isCurrent = index == player.MapIndex;

				m_index = index;
				m_controller = controller;

				// The template is found through its name, so MapNames and MapTemplates must agree
				// for each index.
				string name = TerrainTileTemplate.MapNames[index];
				TerrainTileTemplate.MapTemplate template = TerrainTileTemplate.MapTemplates[name];

				NGUIUtils.setLabel(parent.gameObject, "Label Header", template.Locale);
				if (isCurrent) {
					NGUIUtils.setClick(parent.gameObject, onSelf, true);
				} else {
					NGUIUtils.setClick(parent.gameObject, onClicked, true);
				}

				Transform sprite = UnityUtils.getTransform(parent.gameObject, "Sprite Check");
				sprite.gameObject.SetActive(isCurrent);

				// A new instance of the map's icon prefab is parented to the row on the UI layer,
				// with a fixed offset, tilt and a 1900 scale.
				GameObject mapGo = TemplateCache.getTemplate(template.Icon);
				mapGo = (GameObject)Instantiate(mapGo);
				UnityUtils.SetLayer(mapGo, NGUIUtils.LAYER_UI);
				mapGo.transform.parent = parent;
				mapGo.transform.localPosition = new Vector3(0.0f, 0.0f, -200.0f);
				mapGo.transform.localRotation = Quaternion.Euler(-20.0f, 60.0f, -35.0f);
				mapGo.transform.localScale = Vector3.one * 1900.0f;
			}

			void onClicked () {
				m_controller.clicked(m_index);
			}

			void onSelf() {
				m_controller.clicked(-1);
			}
		}
	}
}
