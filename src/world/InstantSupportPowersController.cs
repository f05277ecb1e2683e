/*
 * Runs the support-power screen where powers are bought instantly. Create loads the prefab and
 * adds this component. Awake builds a blurred backdrop, and Start wires the close and back
 * handlers and lays out one InstantStorePowerSlot per available power on the card table. Picking a
 * card either asks to spend influence or opens the resource purchase flow. A confirmed purchase
 * spends the cost, adds the power at once, closes, and raises OnPowerStarted. onClose undoes what
 * init changed (item camera depth, back handler) and releases the backdrop, HUD and slots, so it
 * depends on Start having run.
 */
using System.Collections.Generic;
using UnityEngine;

using settings;
using Engine;
using utils;
using world.ui;
using UI;

namespace world
{
	public class InstantSupportPowersController : SupportPowersController
	{
		private GameObject m_blurredBackground;
		private List<InstantStorePowerSlot> m_storeSlots;

		private PlayerHud m_playerHud;

		private Transform m_itemCamera;
		/// <summary>
		/// Back handler that was installed before this screen opened. onClose puts it back.
		/// </summary>
		private ProcessManager.Callback m_onBackFurther;
		/// <summary>
		/// Item camera depth saved by init and restored by onClose.
		/// </summary>
		private float m_cameraDepth;

		#region Lifecycle Functions

		public InstantSupportPowersController() : base()
		{
		}

		public static void Create()
		{
			GameObject obj = NGUIUtils.Create("UI/Game/SupportPowers - Purchase", 1);
			InstantSupportPowersController spc = obj.AddComponent<InstantSupportPowersController>();
			// Assigned right after AddComponent. initCards fills this list during Start, so it
			// must exist by then.
			spc.m_storeSlots = new List<InstantStorePowerSlot>();
		}

		public new void Awake()
		{
			// The object stays inactive while the backdrop is configured and is reactivated at the
			// end of Awake.
			gameObject.SetActive(false);

			m_blurredBackground = BlurredBackBufferDeferred.Create();
			BlurredBackBufferDeferred bbbd = m_blurredBackground.GetComponent<BlurredBackBufferDeferred>();
			bbbd.Parent = gameObject.transform;
			bbbd.Depth = -150;
			bbbd.Position = 0f;
			bbbd.AddCamera(NGUIUtils.UiCam);
			bbbd.AddCamera(world.ui.mechbay.MechBayController.Instance.additionalCameras());
			// Keeps this screen itself out of the blur.
			bbbd.ExcludeFromBlur(gameObject);

			// MechLab support for cards disabling.
			GameObject grid = GameObject.Find("Grid");
			if (grid != null)
			{
				List <Transform> cards = new List<Transform>();
				UnityUtils.getTransforms(grid, "Card", cards);

				foreach (Transform card in cards)
				{
					// Only cards active in the hierarchy go on the backdrop's disabled list.
					// Inactive ones are left alone.
					if (card.gameObject.activeInHierarchy)
						bbbd.AddToDisabledList(card.gameObject);
				}
			}

			gameObject.SetActive(true);
		}

		public void Start()
		{
			init();

			initCards();

			m_playerHud = new PlayerHud(gameObject, false, false);
		}

		private void init()
		{
			Transform itemCamera = UnityUtils.getTransform(UIRoot.list[0].gameObject, "ItemCamera Foreground");
			Transform uiCamera = UnityUtils.getTransform(UIRoot.list[0].gameObject, "UICamera Foreground");
			m_itemCamera = itemCamera;
			m_cameraDepth = itemCamera.camera.depth;
			// Places the item camera just below the UI camera. The old depth is kept in
			// m_cameraDepth for onClose.
			itemCamera.camera.depth = uiCamera.camera.depth - 1;
			NGUIUtils.enableItemCamera(false, true);
			NGUIUtils.setClick(gameObject, "Button Close", onClose);
			NGUIUtils.enableItemCamera(true, true);

			NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("ui", "support_powers"));
			// Saves the current back handler before replacing it, so the chain can be restored on
			// close.
			m_onBackFurther = ProcessManager.onBack;
			ProcessManager.setOnBack(onBack);
		}

		private void initCards()
		{
			// Tags
			Transform scroll = UnityUtils.getTransform(gameObject, "Scroll View");
			Transform grid = UnityUtils.getTransform(scroll.gameObject, "Table");
			UITable uigrid = grid.GetComponentInChildren<UITable>();
			UIScrollView scrollViewComp = scroll.GetComponent<UIScrollView>();

			// Get List.
			List<PowerTemplate> powers = getAvailablePowers();
			
			// Create Card Objects.
			foreach (PowerTemplate t in powers)
			{
				InstantStorePowerSlot slot = new InstantStorePowerSlot(t, this, NGUIUtils.LAYER_FOREGROUND_OBJECT);
				m_storeSlots.Add(slot);
			}

			int i = 0;

			float z = 0.1f;
			int count = grid.transform.childCount;
			// Clones the first child until there is one per power. For example, 2 children and 5
			// powers give 3 copies. If powers is non-empty, at least one child must already exist
			// to clone.
			for (i = count; i < powers.Count; ++i)
				grid.GetChild(0).gameObject.copy();

			i = 0;
			foreach (InstantStorePowerSlot slot in m_storeSlots)
			{
				GameObject obj = grid.GetChild(i).gameObject;
				// Each card gets its own z offset: 0.1, 0.2, 0.3 and so on.
				slot.init(obj, z);
				z += 0.1f;
				++i;
			}

			// Destroys only the original children that got no slot. For example, 4 children and 2
			// powers remove children 2 and 3. GameObject.Destroy defers removal to the end of the
			// frame, so indices stay stable during the loop.
			while (i < count)
				GameObject.Destroy(grid.GetChild(i++).gameObject);

			uigrid.repositionNow = true;
			uigrid.Reposition();
			scrollViewComp.ResetPosition();
			// A second scroll reset is scheduled 0.2 seconds after the first.
			ProcessManager.instance.addCallback(0.2f, delegate(System.Object data)
			{
				scrollViewComp.ResetPosition();
			}, null);
		}
		#endregion

		#region Public Functions
		public override void storeSlotSelected(StorePowerSlot slot)
		{
			int[] cost = slot.Template.getBuyAndBribeCostAsInfluence();
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			Player.EBuyResult result = player.canBuy(cost);
			// The popup receives the slot as data and the cost getter as a delegate. Results other
			// than Success and NoCash do nothing.
			if (result == Player.EBuyResult.Success)
			{
				SpendInfluenceQueryPopupLayer ppl = new SpendInfluenceQueryPopupLayer("notices:supportpower_widget_skipQuery", PopupLayer.EType.YesNo, onPurchaseQuery, slot, slot.Template.getBuyAndBribeCostAsInfluence);
				ppl.Target = gameObject;
				ppl.DisplayObjectLayer = NGUIUtils.LAYER_FOREGROUND;
				ppl.AdditionalCameras.Add(NGUIUtils.UiCam);
				LayerManager.Current.addLayer(ppl);
			}
			else if (result == Player.EBuyResult.NoCash)
			{
				List<Camera> cameras = new List<Camera>();
				cameras.Add(NGUIUtils.UiCam);
				cameras.Add(NGUIUtils.ItemCamera().camera);
				// Passes the missing cost and the slot to the resource purchase flow, with both
				// the UI and item cameras.
				PurchaseResourcesController.Create(cost, Localizer.lookup("notices", "generic_notEnoughInfluence"), onPurchasePopupClosed, slot, null, gameObject, cameras);
			}
		}

		#endregion

		#region Private Functions

		private void onPurchasePopupClosed(PurchaseResourcesController.EResult popupResult, object data)
		{
		}

		private void onPurchaseQuery(PopupLayer.EResult popupResult, object data)
		{
			if (popupResult == PopupLayer.EResult.Yes)
			{
				// data is the slot handed to the popup by storeSlotSelected.
				InstantStorePowerSlot slot = (InstantStorePowerSlot)data;
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				int[] cost = slot.Template.getBuyAndBribeCostAsInfluence();
				// The cost is read and spent again at confirmation time. If spend does not return
				// Success, nothing is added and the screen stays open.
				if (player.spend(cost, Player.EUpdateResourcesContext.SpeedupPowerBuild) == Player.EBuyResult.Success)
				{
					player.PowersData.addPowerInstant(slot.Template);
					onClose();

					// The -1 argument is ignored by PVPSupportSlots, which rebuilds its whole
					// queue on this event.
					if (UIDispatcher.Instance.OnPowerStarted != null)
						UIDispatcher.Instance.OnPowerStarted(-1);
				}
			}
		}

		private void onBack(System.Object data)
		{
			onClose();
		}

		protected override void onClose()
		{
			// Undoes init's depth change. The saved fields are cleared afterwards, so onClose must
			// run only once.
			m_itemCamera.camera.depth = m_cameraDepth;
			NGUIUtils.enableItemCamera(true, false);
			
			if (m_blurredBackground != null)
			{
				BlurredBackBufferDeferred.Dispose(m_blurredBackground);
				m_blurredBackground = null;
			}

			m_playerHud.dispose();
			m_playerHud = null;
			m_itemCamera = null;

			foreach (InstantStorePowerSlot slot in m_storeSlots)
				slot.dispose();

			m_storeSlots.Clear();
			m_storeSlots = null;

			// Restores the back handler saved by init before the base close runs.
			ProcessManager.setOnBack(m_onBackFurther);
			m_onBackFurther = null;

			base.onClose();
		}
		#endregion

	} 
}
