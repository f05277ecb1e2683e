/*
 * Runs the build store screen. CreateStore instantiates the store prefab, attaches this controller
 * and records the close callback and an optional template to focus. Awake adds a blurred backdrop,
 * and Start picks a content view, builds one tab per configured tab and fills the remembered tab.
 * Each tab load gathers the object and boost templates for that tab, sorts them, and clones or
 * destroys item rows to match. It then draws 3D previews and the cost, cap, lock and badge state.
 * Click handlers route to buyItem, and completed purchases end in OnStoreClose, which destroys the
 * prefab and calls the close callback.
 */
using System.Collections.Generic;
using UnityEngine;

namespace world
{
	public class StoreController : UnityEngine.MonoBehaviour
	{
		/// <summary>
		/// Sprite names for an item's Image Button; updateCosts picks the focused one when the
		/// player can buy the item and the normal one otherwise.
		/// </summary>
		const string PANEL_BUY_ENABLED = "Card_Focused";
		const string PANEL_BUY_DISABLED = "Card_Normal";

		/// <summary>
		/// Sprite names for an item's "Buttons" sprite, applied only through setButtonSpriteComp.
		/// </summary>
		const string BUTTON_BUY_ENABLED = "bt_Action_Primary";
		const string BUTTON_BUY_DISABLED = "bt_Action_Disabled";

		/// <summary>
		/// Color.clear marks the colour as not yet captured; the first loadObjects reads the real
		/// title colour from the template row and keeps it for buyable items.
		/// </summary>
		private Color m_originalTitleColor = Color.clear;
		/// <summary>
		/// Opaque mid grey used for the titles of items the player cannot buy.
		/// </summary>
		private Color m_disabledTitleColor = new Color( 0.5f, 0.5f, 0.5f, 1 );

		/// <summary>
		/// Prefab path passed to NGUIUtils.Create in CreateStore.
		/// </summary>
		private const string ASSET_LOCATION	  = "UI/Game/BuildMenu";

		public delegate void OnEvent();
		
		/// <summary>
		/// Root of the instantiated store prefab; views and components are searched under it, and
		/// OnStoreClose destroys it.
		/// </summary>
		private GameObject			Store;

		/// <summary>
		/// Binds one cloned item row to its template. Click handlers find the row by comparing the
		/// sender GameObject with MainButton or InfoButton.
		/// </summary>
		private class ItemController
		{
			public GameObject item;
			public GameObject MainButton;
			public GameObject InfoButton;
			public settings.ObjectTemplate template;

			/// <summary>
			/// Shows or hides the row's "Label New" child, which createStoreObjects fills with
			/// "New" or "More".
			/// </summary>
			public void toggleBadge(bool active)
			{
				Transform countBubble = utils.UnityUtils.getTransform(item, "Label New");
				countBubble.gameObject.SetActive(active);
			}
		}

		/// <summary>
		/// One tab of the tab bar. The button field is matched against click senders, and Object is
		/// the tab root that holds the "Badge" child.
		/// </summary>
		public class TabController
		{
			public GameObject button;
			public GameObject Object;
			public settings.Settings.Tab tab;

			/// <summary>
			/// Sums the home player's NewBuilding and MoreOfABuilding news counts for this tab's
			/// name. For example, 2 new plus 1 more shows a badge labelled "3", and a total of 0
			/// hides the badge.
			/// </summary>
			public void updateBadge()
			{
				Transform countBubble = utils.UnityUtils.getTransform(Object, "Badge");

				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				int buildingCount = player.NewsData.getCount(NewsCategory.NewBuilding, tab.Name);
				int moreCount = player.NewsData.getCount(NewsCategory.MoreOfABuilding, tab.Name);
				int totalCount = buildingCount + moreCount;
				if (totalCount > 0)
				{
					countBubble.gameObject.SetActive(true);
					utils.NGUIUtils.setLabel(countBubble.gameObject, "Label", totalCount.ToString());
				}
				else
				{
					countBubble.gameObject.SetActive(false);
				}
			}
		}

		// reference to our view in the current scene
		private GameObject m_view;
		/// <summary>
		/// Created in Awake and released by disposeBackground; it is set to null after release so a
		/// second dispose does nothing.
		/// </summary>
		private GameObject m_blurredBackground;

		//delegate callbacks
		private OnEvent				OnClosed;
		
		/// <summary>
		/// Rebuilt by every loadObjects in sorted display order, so entry i matches child i of the
		/// item holder.
		/// </summary>
		private List<ItemController>				m_itemController;
		/// <summary>
		/// Filled in setupTabs in the same order as settings.Settings.Tabs and the tab table's
		/// children.
		/// </summary>
		private List<TabController>					m_tabControllers;

		/// <summary>
		/// Previews rotated every frame by Update; m_nonSpinningDisplayObjects holds previews that
		/// stay still. disposeDisplayObjects clears both.
		/// </summary>
		private List<GameObject>					m_displayObjects;
		private List<GameObject>					m_nonSpinningDisplayObjects;

		/// <summary>
		/// Static, so the chosen tab survives between store instances; SetLastTab and loadObjects
		/// write it, and setupTabs reads it to choose the starting tab.
		/// </summary>
		private static settings.Settings.Tab m_lastTab = null;

		private Engine.Layer						m_screenLayer;
		private world.ui.ObjectLocalRotator			m_rotator;
		/// <summary>
		/// Template to scroll into view; loadObjects finds it with IndexOf, which compares by
		/// reference.
		/// </summary>
		private settings.ObjectTemplate				m_focusObject;
		private UI.PlayerHud						m_playerHud;

		/// <summary>
		/// Ground point for direct placement; buyItem resets it to Vector3.zero, and zero after the
		/// clear-area search means no spot was found.
		/// </summary>
		private Vector3 m_buildPosition;
		/// <summary>
		/// True when ClientSettings.isWideScreen() is true; this selects the "ContentView Phone"
		/// view and a UITable item holder instead of the tablet view and UIGrid.
		/// </summary>
		bool m_phoneLayout;
		
		/// <summary>
		/// Sets the static last tab before the prefab exists so setupTabs opens the focus item's
		/// tab. If the new object is active, Unity runs Awake inside AddComponent, before these
		/// fields are assigned. Start, which reads Store, runs later once they are set. The music
		/// dampened here is restored in OnDestroy.
		/// </summary>
		public static void
		CreateStore(OnEvent onClosed, settings.ObjectTemplate focusObject)
		{
			if (focusObject != null)
			{
				SetLastTab(focusObject.Tab);
			}

			GameObject o = utils.NGUIUtils.Create(ASSET_LOCATION, 1);

			StoreController c 	= o.AddComponent<StoreController>();
			c.Store		= o;
			c.OnClosed	= onClosed;
			c.m_focusObject = focusObject;

			utils.NGUIUtils.setTarget(o, o);
			
			Engine.audio.AudioManager.Instance.dampenMusic(true);
		}
		
		/// <summary>
		/// Linear search by name; the first match wins, and an unknown name leaves m_lastTab
		/// unchanged.
		/// </summary>
		public static void SetLastTab(string name)
		{
			foreach(var tab in settings.Settings.Tabs)
			{
				if (tab.Name == name)
				{
					m_lastTab = tab;
					break;
				}
			}
		}
		
		/// <summary>
		/// Creates the blurred backdrop from the main camera, parented to this object at depth 0
		/// with a 0.25 second fade.
		/// </summary>
		private void Awake()
		{
			// create the background
			m_blurredBackground = UI.BlurredBackBufferDeferred.Create(null, new Camera[] {Camera.main});
			var blurBackground = m_blurredBackground.GetComponent<UI.BlurredBackBufferDeferred>();
			
			// we are our parent
			blurBackground.Parent = base.gameObject.transform;
			blurBackground.Depth = 0;
			blurBackground.Position = 0f;
			blurBackground.FadeTime = 0.25f;
		}
						
		/// <summary>
		/// Runs once CreateStore has set Store. The backing lists and rotator must exist before
		/// setupTabs, because setupTabs loads the first tab and that load adds previews to these
		/// lists.
		/// </summary>
		private void Start()
		{
			UIPanel panel = Store.GetComponent< UIPanel >();
			panel.SetAnchor(utils.NGUIUtils.UiCam.transform);
			
			// Clears every world layer before pushing this screen's own layer; OnDestroy removes
			// only that one layer again.
			WorldInstance.LayerManager.removeAll();
			
			utils.NGUIUtils.enableItemCamera(false, true);
			
			m_screenLayer = new Engine.ScreenLayer();
			WorldInstance.LayerManager.addLayer(m_screenLayer);
			
			m_displayObjects = new List<GameObject>();
			m_nonSpinningDisplayObjects = new List<GameObject>();
			m_rotator = new world.ui.ObjectLocalRotator();
			
			// The phone and tablet views are toggled as a pair, so exactly one is active and
			// m_view points at it.
			m_phoneLayout = settings.ClientSettings.isWideScreen();

			GameObject wideContentView = utils.UnityUtils.getTransform(Store, "ContentView Tablet").gameObject;
			GameObject phoneContentView = utils.UnityUtils.getTransform(Store, "ContentView Phone").gameObject;
			if(m_phoneLayout)
			{
				wideContentView.SetActive(false);
				phoneContentView.SetActive(true);
				m_view = phoneContentView;
			}
			else
			{
				wideContentView.SetActive(true);
				phoneContentView.SetActive(false);
				m_view = wideContentView;
			}

			utils.NGUIUtils.setLabel(base.gameObject, "Label Hint", 	Localizer.lookup("ui:buildMenu_hint"));
			utils.NGUIUtils.setLabel(base.gameObject, "Label Title",	Localizer.lookup("ui", "buildMenu_Header"));

			setupTabs();
			
			Transform playerHudAnchor = utils.UnityUtils.getTransform(Store, "Anchor TopRight");
			
			m_playerHud = new UI.PlayerHud(playerHudAnchor.gameObject, false, false);

			utils.StatsManager.shop("build", "display", null);
			
			// Routes the back action to onBack; OnStoreClose restores the default handler.
			Engine.ProcessManager.setOnBack(onBack);
		}

		/// <summary>
		/// When no tutorial is active, the store closes with non-null data, so OnStoreClose also
		/// invokes OnSetStartingLayer; otherwise the default back handler runs.
		/// </summary>
		void onBack(object data)
		{
			if (utils.NGUIUtils.TUTORIAL_SINGULAR == null)
			{
				OnStoreClose(true);
			}
			else
			{
				// Only allow close during tutorial.
				Engine.ProcessManager.DefaultOnBack(null);
			}
		}

		private void resetView()
		{
			utils.NGUIUtils.resetTable(m_view);
		}

		/// <summary>
		/// Idempotent: disposeBackground is called from OnDestroy and also early from
		/// onNoCommandRank.
		/// </summary>
		private void disposeBackground()
		{
			if(m_blurredBackground != null)
			{
				UI.BlurredBackBufferDeferred.Dispose(m_blurredBackground);
				m_blurredBackground = null;				
			}
		}

		/// <summary>
		/// Runs after the deferred Destroy in OnStoreClose. It tears down the previews, item
		/// camera, HUD and screen layer, drops references, releases screen assets and undampens
		/// music.
		/// </summary>
		void OnDestroy()
		{
			// While the application quits, none of the cleanup below runs.
			if(Engine.ProcessManager.ApplicationQuitting)
				return;

			disposeBackground();

			disposeDisplayObjects();
			
			utils.NGUIUtils.enableItemCamera(false, false);

			m_playerHud.dispose();

			if(WorldInstance.LayerManager != null)
			{
				WorldInstance.LayerManager.removeLayer(m_screenLayer);
			}

			m_itemController.Clear();
			m_tabControllers.Clear();
			
			m_view				= null;
			m_itemController	= null;
			m_tabControllers	= null;
			m_screenLayer		= null;
			m_rotator			= null;
			m_playerHud			= null;
			
			Platform.MemoryManager.ReleaseScreenAssets();
			
			Engine.audio.AudioManager.Instance.undampenMusic();
		}

		/// <summary>
		/// Turns the tab table's first child into one tab per configured tab, labels and sizes each
		/// one, marks the focused one, and loads the items of the chosen tab.
		/// </summary>
		private void setupTabs()
		{
			settings.Settings.Tab[] tabs = settings.Settings.Tabs;

			//
			// setup tab buttons
			//
			Transform tabHolder = utils.UnityUtils.getTransform(base.gameObject, "TabBar");
			GameObject tabBar = tabHolder.gameObject;
			
			// Tab width in pixels: 272 when isWideScreen() is true, 244 otherwise.
			int tabWidth = settings.ClientSettings.isWideScreen() ? 272 : 244;

			m_tabControllers = new List<TabController>(tabs.Length);

			UITable table = tabBar.GetComponentInChildren<UITable>();
			//the top item gets cloned so pad that one
			Transform defaultTabTransform = table.gameObject.transform.GetChild(0);
			GameObject defaultTabObject = defaultTabTransform.gameObject;

			//add the right number of tabs!
			for (int i = 1; i < tabs.Length; i++)
			{
				utils.UnityUtils.copy(defaultTabObject);
			}

			TabController desiredTab = null;

			//make them all look right
			foreach (settings.Settings.Tab tab in tabs)
			{
				// m_tabControllers.Count equals the number of tabs already processed, so this
				// reads child 0, 1, 2 and so on in tab order.
				GameObject curGameObject = table.gameObject.transform.GetChild(m_tabControllers.Count).gameObject;

				UIWidget widget = curGameObject.GetComponent<UIWidget>();
				if (widget.width != tabWidth)
				{
					widget.width = tabWidth;

					// After a width change, the object is deactivated and reactivated so its
					// components run their disable and enable handlers again with the new width.
					curGameObject.SetActive(false);
					curGameObject.SetActive(true);
				}

				// The focused tab is the first tab when no tab is remembered, otherwise the tab
				// whose name equals the remembered one. For example, with last tab "Defense", only
				// the tab named "Defense" is focused.
				bool focus = (m_lastTab == null && m_tabControllers.Count == 0) || (m_lastTab != null && m_lastTab.Name.Equals(tab.Name));

				UILabel tLabel = curGameObject.GetComponentInChildren<UILabel>();
				tLabel.text = tab.Locale;

				if (focus)
				{
					TweenColor tc =  curGameObject.GetComponentInChildren<TweenColor>();
					// Jumps the colour tween to its end state so the focused tab shows its
					// selected colour at once.
					tc.tweenFactor = 1;
					UIToggle toggle = curGameObject.GetComponent<UIToggle>();
					toggle.value = focus;
				}

				TabController tabController = new TabController();

				tabController.tab = tab;
				tabController.Object = curGameObject;
				tabController.button = curGameObject.GetComponentInChildren<UIButton>().gameObject;
				tabController.updateBadge();

				// Uses the same name match as focus, but only when a tab is remembered; otherwise
				// the first tab is loaded below.
				if (m_lastTab != null && tab.Name == m_lastTab.Name)
				{
					desiredTab = tabController;
				}

				m_tabControllers.Add(tabController);
			}

			// Lays out the tabs only after all widths and labels are set.
			table.Reposition();

			if (desiredTab != null)
			{
				loadObjects(desiredTab);
			}
			else
			{
				loadObjects(m_tabControllers[0]);
			}
		}

		//-------------------------------------
		// Used when changing tabs
		public void loadObjects(TabController tabController)
		{
			settings.Settings.Tab tab = tabController.tab;
			// A null tab with no remembered tab returns without changing anything; a null tab
			// alone falls back to the remembered tab.
			if (tab == null && m_lastTab == null)
			{
				return;
			}

			if (tab == null)
			{
				tab = m_lastTab;
			}

			string tabName = tab.Name;

			disposeDisplayObjects();

			Player player = Player.getPlayer(UserSerialization.ELocation.Home);

			// Recording the tab here lets OnTabClicked skip reloading it and lets the next store
			// open on it.
			m_lastTab = tab;

			//
			//these will have a list of all the items we're going to present
			//
			UIWidgetContainer itemHolder = null;
			if (m_phoneLayout)
			{
				UITable table = Store.GetComponentInChildren< UITable >();
				// Sorting is switched off so the holder keeps child order, which follows the
				// comparer order below.
				table.sorting = UITable.Sorting.None;

				itemHolder = table as UIWidgetContainer;
			}
			else
			{
				UIGrid content = Store.GetComponentInChildren< UIGrid >();
				content.sorting = UIGrid.Sorting.None;

				itemHolder = content as UIWidgetContainer;
			}

			//
			// Lists all buildings and boosts that should display in the store by the provided displayTab
			//
			Dictionary<string, settings.ObjectTemplate> list = new Dictionary<string, settings.ObjectTemplate>();
			foreach (KeyValuePair<string, settings.ObjectTemplate> entry in settings.ObjectTemplate.Templates)
			{
				settings.ObjectTemplate itemToTest = entry.Value;
				if (itemToTest.Tab == tabName && world.ui.NewItemsHelper.isVisibleInStore(player, itemToTest))
				{
					list[entry.Key] = itemToTest;
				}
			}

			foreach (KeyValuePair<string, settings.BoostTemplate> entry in settings.BoostTemplate.BoostTemplates)
			{
				settings.BoostTemplate itemToTest = entry.Value;
				if (itemToTest.Tab == tabName && world.ui.NewItemsHelper.isVisibleInStore(player, itemToTest))
				{
					list[entry.Key] = itemToTest as settings.ObjectTemplate;
				}
			}

			//
			// clone proper number of items
			//
			GameObject defaultItem = itemHolder.transform.GetChild(0).gameObject;
			int numItems = list.Count;
			while(numItems > itemHolder.transform.childCount)
			{
				utils.UnityUtils.copy(defaultItem);
			}

			//cleanup any extra pieces
			while (numItems < itemHolder.transform.childCount)
			{
				// DestroyImmediate lowers childCount within the loop; the deferred Object.Destroy
				// would leave the count unchanged until frame end.
				GameObject.DestroyImmediate(itemHolder.transform.GetChild(itemHolder.transform.childCount - 1).gameObject);
			}

			// The colour is read once per controller, before updateCosts has recoloured any title,
			// and later loads reuse it.
			if (m_originalTitleColor == Color.clear)
			{
				Transform labelItem = utils.UnityUtils.getTransform(defaultItem, "Label Item");
				UILabel label = labelItem.GetComponent< UILabel >();
				m_originalTitleColor = label.color;
			}

			//
			// process each of the store items
			//
			m_itemController = new List<StoreController.ItemController>(list.Count);
			List<settings.ObjectTemplate> itemsInOrder = new List<settings.ObjectTemplate>(list.Count);
			foreach (KeyValuePair<string, settings.ObjectTemplate> entry in list)
			{
				itemsInOrder.Add(entry.Value);
			}
			settings.ObjectTemplate.ObjectTemplateComparer comparer = new settings.ObjectTemplate.ObjectTemplateComparer();
			// Rows are bound in this sorted order, so the ObjectTemplateComparer decides the
			// on-screen sequence.
			itemsInOrder.Sort(comparer); 
			
			int itemCount = 0;
			foreach(settings.ObjectTemplate template in itemsInOrder)
			{
				GameObject item 			= itemHolder.transform.GetChild(itemCount++).gameObject;
				Transform  imageButton 		= utils.UnityUtils.getTransform(item, "Image Button");
				Transform  infoButton 		= utils.UnityUtils.getTransform(item, "Info Button");
								
				ItemController itemController = new ItemController();

				itemController.item 		= item;
				itemController.MainButton	= imageButton.gameObject;
				itemController.InfoButton	= infoButton.gameObject;
				
				itemController.template = template;

				// The news entries of every displayed template go through executeEntry before the
				// tab badge is recomputed at the end of the loop.
				player.NewsData.executeEntry(NewsCategory.NewBuilding, template.Id);
				player.NewsData.executeEntry(NewsCategory.MoreOfABuilding, template.Id);
				m_itemController.Add(itemController);
			}

			tabController.updateBadge();

			// Previews and lock state come first; updateCosts then sets the buy panels and cost
			// buttons for the same rows.
			createStoreObjects();
			
			updateCosts();
			
			if(m_phoneLayout)
			{
				(itemHolder as UITable).Reposition();
			}
			else
			{
				(itemHolder as UIGrid).Reposition();
			}
			// Added after Reposition so the collider reflects the laid-out rows.
			NGUITools.AddWidgetCollider(itemHolder.gameObject);

			// IndexOf gives -1 when there is no focus item or it belongs to another tab. Only an
			// index above 3 scrolls. For example, index 6 moves the view left by child 4's x
			// position, so two rows show before the focus item.
			int focusIndex = itemsInOrder.IndexOf(m_focusObject);

			if (focusIndex > 3)
			{
				Transform item = itemHolder.transform.GetChild(focusIndex - 2);
				UIScrollView scrollView = m_view.GetComponent<UIScrollView>();
				scrollView.ResetPosition();
				scrollView.MoveRelative(Vector3.right * -item.localPosition.x);
				scrollView.RestrictWithinBounds(true);
			}
			else
			{
				resetView();
			}
		}
		
		/// <summary>
		/// For each row, the result of canBuy chooses the panel sprite and title colour. The cost
		/// area shows a free label for a pending gift, else a promo look for promo templates, else
		/// the cost of the actual template. It is run after each load and after resources are
		/// bought.
		/// </summary>
		private void updateCosts()
		{ 
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			
			foreach(ItemController itemController in m_itemController)
			{
				Transform  imageButton		= utils.UnityUtils.getTransform(itemController.item, "Image Button");
				UIButton   buttonSpriteComp = imageButton.gameObject.GetComponent< UIButton >();

				string name = getItemName(itemController.template);
				if(player.canBuy(itemController.template) == Player.EBuyResult.Success)
				{
					buttonSpriteComp.normalSprite 	= PANEL_BUY_ENABLED;
					buttonSpriteComp.pressedSprite 	= PANEL_BUY_ENABLED;
					buttonSpriteComp.hoverSprite 	= PANEL_BUY_ENABLED;

					utils.NGUIUtils.setLabel(itemController.item, "Label Item", 	name, m_originalTitleColor);
				}
				else
				{
					buttonSpriteComp.normalSprite 	= PANEL_BUY_DISABLED;
					buttonSpriteComp.pressedSprite 	= PANEL_BUY_DISABLED;
					buttonSpriteComp.hoverSprite 	= PANEL_BUY_DISABLED;

					utils.NGUIUtils.setLabel(itemController.item, "Label Item",	name, m_disabledTitleColor);
				}
				
				utils.NGUIUtils.setLabel(itemController.item, "Label Type", 	string.Empty);

				//
				// These are here to respond to color changes regardless of their enabled state
				//
				{
					buttonSpriteComp.isEnabled = false;
					buttonSpriteComp.isEnabled = true;
				}

				Transform resourcesHolder = utils.UnityUtils.getTransform(itemController.item, "Buttons");

				// A pending gift wins over promo and normal cost display.
				if (player.Gifts.getPending(itemController.template.Id, true) > 0)
				{
					utils.UnityUtils.setCostButtonToFree(resourcesHolder.gameObject, Localizer.lookup("ui", "buildMenu_free"));
				}
				else if (itemController.template.isPromo())
				{
					utils.UnityUtils.setCostButtonToPromo(resourcesHolder.gameObject);
				}
				else
				{
					utils.UnityUtils.updateCostButton(resourcesHolder.gameObject, settings.ObjectTemplate.getActualTemplate(itemController.template));
				}
			}
		}
		
		/// <summary>
		/// For each bound row, this sets the cap labels, command rank lock, news badge and timers.
		/// It also creates the 3D previews, registering them for rotation or as static.
		/// </summary>
		private void createStoreObjects()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			bool wideScreenLayout = settings.ClientSettings.isWideScreen();
			foreach(ItemController itemController in m_itemController)
			{
				settings.ObjectTemplate template = itemController.template;
				GameObject item 	= itemController.item.gameObject;
				
				//
				// Add Level for lockouts
				//
				Transform levelLocked = utils.UnityUtils.getTransform(item, "Label Level");
				
				//
				//  Add Population for structures requiring it
				//
				Transform population3Short = utils.UnityUtils.getTransform(item, "Label Cap ");
				Transform population5Short = utils.UnityUtils.getTransform(item, "Label Cap 2");
				
				Transform caplockIcon = utils.UnityUtils.getTransform(item, "Sprite Timer");
				Transform caplockTime = utils.UnityUtils.getTransform(item, "Label Timer");
				
				Transform cappedIconBig = utils.UnityUtils.getTransform(item, "Sprite Caps");
				// The small cap icon is the "Sprite" child of the second cap label, not a direct
				// child of the row.
				Transform cappedIconSmall= utils.UnityUtils.getTransform(population5Short.gameObject, "Sprite");
				
				// All cap widgets start hidden, and only the branch below that applies turns one
				// on.
				population3Short.gameObject.SetActive(false);
				population5Short.gameObject.SetActive(false);
				cappedIconBig.gameObject.SetActive(false);
				cappedIconSmall.gameObject.SetActive(false);
				
				bool largeFormat = false; // 2 or 3 character string
				bool capMet = false;
				
				string sCapIcon = settings.CapTemplate.getIcon(template, ref largeFormat);
				string sMaxString = settings.CapTemplate.getDisplayString(player, template, ref capMet);
				
				GameObject capTextHolder = null;
				// Cap UI is chosen when there is an icon or a non-empty count string. largeFormat
				// picks the big icon with the first label; otherwise the small icon with the
				// second label. The text holder is shown only in the unlocked branch.
				if (sCapIcon != null || sMaxString != string.Empty)
				{
					GameObject capIconHolder;
					if (largeFormat)
					{
						// Big icon and text
						capTextHolder = population3Short.gameObject;
						capIconHolder = cappedIconBig.gameObject;
					}
					else
					{
						// Only the text
						capTextHolder = population5Short.gameObject;
						capIconHolder = cappedIconSmall.gameObject;
					}
					
					// The icon holder is active only when an icon exists, though the sprite name
					// is assigned either way.
					capIconHolder.SetActive(sCapIcon != null); // Only set it if there is an icon
					UISprite sprite = capIconHolder.GetComponent< UISprite >();
					sprite.spriteName  = sCapIcon;
				}
				
				//
				// Check if command rank too low to buy
				//
				bool requiresHigherCommandRank = player.CommandRank < template.RequiredCommandRank;
				UIButton buttonSpriteComp = itemController.InfoButton.GetComponent< UIButton >();
				Transform buttons = utils.UnityUtils.getTransform(itemController.item, "Buttons");
				UISprite spriteComp = buttons.GetComponent< UISprite >();
				
				if (requiresHigherCommandRank) // COMMAND RANK LOCKED
				{
					levelLocked.gameObject.SetActive(true);
					caplockIcon.gameObject.SetActive(false);
					caplockTime.gameObject.SetActive(false);
					itemController.toggleBadge(false);
					setButtonSpriteComp(false, spriteComp);
					buttonSpriteComp.isEnabled = false;

					string lockedMessage = "buildMenu_requiredCommandRank";
					int requiredCommandRank = template.RequiredCommandRank;
					utils.NGUIUtils.setLabel(item, "Label Level", Localizer.lookup("ui", lockedMessage, Localizer.sub("value", requiredCommandRank.ToString())), utils.TextUtils.INVALID_COLOR);
				}
				else // NOT LOCKED
				{
					setButtonSpriteComp(true, spriteComp);
					
					levelLocked.gameObject.SetActive(false);
					
					// The badge shows when either news entry is countable; the label reads "New"
					// when the new-building entry counts, otherwise "More".
					NewsEntry newBuildingEntry = player.NewsData.getEntry(NewsCategory.NewBuilding, template.Id);
					NewsEntry newMoreEntry = player.NewsData.getEntry(NewsCategory.MoreOfABuilding, template.Id);
					
					bool newBuilding = newBuildingEntry != null && newBuildingEntry.isCountable(player);
					bool moreBuilding = newMoreEntry != null && newMoreEntry.isCountable(player);
					
					itemController.toggleBadge(newBuilding || moreBuilding);
					utils.NGUIUtils.setLabel(item, "Label New",  Localizer.lookup("ui", newBuilding ? "New" : "More"));
					
					caplockIcon.gameObject.SetActive(true);
					buttonSpriteComp.isEnabled = true;
					
					if (capTextHolder != null)
					{
						capTextHolder.SetActive(true);
						// The count label is the row child named after the holder. It turns
						// INVALID_COLOR when the cap is met, and the buy sprite is then greyed,
						// overriding the enable at 607.
						utils.NGUIUtils.setLabel(item, capTextHolder.name , sMaxString, 
							capMet ? utils.TextUtils.INVALID_COLOR : Color.white);
						utils.NGUIUtils.setLabel(capTextHolder, "Label", Localizer.lookup("ui:buildMenu_numBuilt"));
						if (capMet)
						{
							setButtonSpriteComp(false, spriteComp);
						}
					}
					
					//
					// Timers for boost and walling on time
					//
					if (template.BuildTime != 0) // A build timer
					{
						caplockTime.gameObject.SetActive(true);
						string buildTime = Localizer.lookup("ui:buildMenu_buildTime",  Localizer.sub("value", utils.TimeUtils.format(template.BuildTime)));
						utils.NGUIUtils.setLabel(item, "Label Timer", buildTime);
					}
					else if(template.isBoost()) // Boost timer
					{
						long lifetime = player.Boosts.getRemainingTimeByTemplate(template.Id);
						if (lifetime == 0)
						{
							caplockTime.gameObject.SetActive(false);
							caplockIcon.gameObject.SetActive(false);
						}
						else
						{
							caplockTime.gameObject.SetActive(true);
							caplockIcon.gameObject.SetActive(true);
							string lifetimeRemainingString = Localizer.lookup("ui:buildMenu_boostRemaining",  Localizer.sub("value", utils.TimeUtils.format(lifetime)));
							utils.NGUIUtils.setLabel(item, "Label Timer", lifetimeRemainingString);
						}
					}
					else
					{
						caplockTime.gameObject.SetActive(false);
						caplockIcon.gameObject.SetActive(false);
					}
				}
				
				//
				// Display Image
				//
				bool hasHud = false;
				string hudName = null;
				// A null image name means the row gets no preview at all.
				string imageName = settings.ObjectTemplate.getTemplateDisplayName(template, ref hudName, ref hasHud);
				
				if (imageName != null)
				{
					GameObject display = null;
					// Horizontal preview offset: 0 on widescreen and 170 otherwise, changed to -35
					// and 110 when spawn waves are drawn beside it.
					float displayOffset = wideScreenLayout ? 0 : 170;

					//show the waves behind the structure
					if (template.Waves != null)
					{
						displayOffset = wideScreenLayout ? -35 : 110;

						// Each wave key resolves through SpawnWavesSettings to an EnemyTemplate,
						// and its unit preview is added to the spinning list. Dictionary lookups
						// throw KeyNotFoundException for a missing key.
						for (int i = 0; i < template.Waves.Length; ++i)
						{
							//our string key
							string spawn = template.Waves[i];
							//the actual entity
							settings.SpawnWavesSettings wave = settings.SpawnWavesSettings.Templates[spawn];
							//the resulting unit the entity generates in our world
							settings.EnemyTemplate unit = settings.EnemyTemplate.Templates[wave.Unit];

							display = utils.UnityUtils.createDisplayObject(itemController.item.transform, unit.Template, 40f);
							utils.UnityUtils.SetLayer(display, utils.NGUIUtils.LAYER_UI_OBJECT);
						
							if (wideScreenLayout)
							{
								display.transform.localPosition = new Vector3(80, 0, 0);
							}
							else
							{
								display.transform.localPosition = new Vector3(250, -170, 0);
							}
							m_displayObjects.Add(display);

							if (requiresHigherCommandRank)
							{
								utils.UnityUtils.setLockedShader(display, true);
							}
						}
					}

					float itemScale = 1f;

					if (wideScreenLayout)
					{
						// Only widescreen previews get the extra build menu scale on top of the
						// template's DisplayScale.
						itemScale = settings.ClientSettings.WidescreenBuildMenuScale;
					}

					display = utils.UnityUtils.createDisplayObject(itemController.item.transform, imageName, template.DisplayScale * itemScale);
					utils.UnityUtils.SetLayer(display, utils.NGUIUtils.LAYER_UI_OBJECT);

					// HUD templates are shown in "Pristine" mode with the "BuildMenu" animation,
					// and then the template's own buildMenu hook runs on the preview.
					if (hasHud)
					{
						utils.UnityUtils.setMode(display, "Pristine");
						utils.UnityUtils.playAnimation(display, "BuildMenu");

						itemController.template.buildMenu(display);
					}
					
					if (wideScreenLayout)
					{
						display.transform.localPosition = new Vector3(displayOffset, 0, 0);
					}
					else
					{
						display.transform.localPosition = new Vector3(displayOffset, -160, 0);
					}
					
					// Update rotates only m_displayObjects, so templates flagged NoDisplaySpin
					// stay still.
					if (template.NoDisplaySpin == true)
					{
						m_nonSpinningDisplayObjects.Add(display);
					}
					else
					{
						m_displayObjects.Add(display);
					}
					
					if (requiresHigherCommandRank)
					{
						// Locked walls are passed false, so they skip the locked shader that other
						// locked previews get.
						utils.UnityUtils.setLockedShader(display, !template.isWall());
					}

					if (template.isBoost())
					{
						// Boost rows get an arrow overlay placed 85 units left of the preview
						// offset, with a layout-dependent depth; it never spins.
						display = utils.UnityUtils.createDisplayObject(itemController.item.transform, "misc:boost", 1);
						Transform boostArrow = utils.UnityUtils.getTransform(display, "boostarrow");
						boostArrow.localScale = Vector3.one;
						boostArrow.localPosition = new Vector3(displayOffset - 85, 50, wideScreenLayout ? 80 : -110);
						m_nonSpinningDisplayObjects.Add(display);
					}
				}
			}
		}

		/// <summary>
		/// Returns early on a null sprite; otherwise it sets the primary sprite in white or the
		/// disabled sprite in grey.
		/// </summary>
		void setButtonSpriteComp(bool enabled, UISprite buttonSpriteComp)
		{
			if (buttonSpriteComp == null)
			{
				return;
			}

			buttonSpriteComp.spriteName = enabled ? BUTTON_BUY_ENABLED : BUTTON_BUY_DISABLED;
			buttonSpriteComp.color = enabled ? Color.white : Color.grey;	
		}

		/// <summary>
		/// Resolves the actual template first. For bundles, the name comes from the localized
		/// bundle string; for example, BundleSize 10 fills "item" with the name and "value" with
		/// "10".
		/// </summary>
		string getItemName(settings.ObjectTemplate template)
		{
			template = settings.ObjectTemplate.getActualTemplate(template);

			string name;
			if (template.BundleSize != 0)
			{
				name = template.Name;
				Dictionary<string, string> paramsDict = new Dictionary<string, string>()
				{
					{ "item",  name },
					{ "value", template.BundleSize.ToString() }
				};
				name = Localizer.lookup("ui:buildMenu_bundleName", paramsDict);
			}
			else
			{
				name = template.Name;
			}
			return name;
		}

		/// <summary>
		/// Null checks cover a destroy that happens before Start has created the lists.
		/// </summary>
		private void disposeDisplayObjects()
		{
			if(m_displayObjects != null)
			{
				utils.UnityUtils.clearObjects(m_displayObjects);
			}
			
			if(m_nonSpinningDisplayObjects != null)
			{
				utils.UnityUtils.clearObjects(m_nonSpinningDisplayObjects);
			}
		}

		/// <summary>
		/// Restores the default back handler and queues the prefab for destruction, so OnDestroy
		/// runs later. Non-null data, which only onBack passes, also invokes OnSetStartingLayer.
		/// The caller's close callback runs last.
		/// </summary>
		private void OnStoreClose(object data)
		{
			Engine.ProcessManager.setOnBack(Engine.ProcessManager.DefaultOnBack);

			GameObject.Destroy(Store);
			
			if (data != null)
			{
				world.WorldDispatcher.instance.OnSetStartingLayer.Invoke();
			}
			
			OnClosed();
		}

		private void
		Update()
		{
			// Advances the rotation of the spinning previews each frame.
			m_rotator.update(m_displayObjects);
		}

		/// <summary>
		/// Data is the clicked GameObject. A tab reloads only when it is not already the remembered
		/// tab, compared by reference.
		/// </summary>
		void OnTabClicked(object data)
		{
			GameObject gameObject = (GameObject) data;

			foreach(TabController tabController in m_tabControllers)
			{
				if (gameObject == tabController.button)
				{
					if (tabController.tab != m_lastTab)
					{
						loadObjects(tabController);
					}
					break;
				}
			}
		}
		
		/// <summary>
		/// Marks the item's news as seen, hides its badge and refreshes every tab badge. It then
		/// opens the info layer over the store with the UI and item cameras.
		/// </summary>
		void OnComponentInfo(object data)
		{
			GameObject gameObject = (GameObject) data;
			foreach(ItemController itemController in m_itemController)
			{
				if (gameObject == itemController.InfoButton)
				{
					Player player = Player.getPlayer(UserSerialization.ELocation.Home);
					player.NewsData.invalidateEntry(NewsCategory.NewBuilding, itemController.template.Id);
					player.NewsData.invalidateEntry(NewsCategory.MoreOfABuilding, itemController.template.Id);
					itemController.toggleBadge(false);
					foreach(TabController tabController in m_tabControllers)
					{
						tabController.updateBadge();
					}

					var info_layer = new world.ui.ObjectTemplateInfoLayer(
							itemController.template, true, onInfoPopupClosed, utils.NGUIUtils.LAYER_FOREGROUND, Store);
					info_layer.AdditionalCameras.Add(utils.NGUIUtils.UiCam);
					info_layer.AdditionalCameras.Add(utils.NGUIUtils.ItemCamera().camera);
					Engine.LayerManager.Current.addLayer(info_layer);

					break;
				}
			}
		}

		/// <summary>
		/// Direct clicks pass ignoreDupes false, so duplicate boosts are still queried.
		/// </summary>
		void OnItemButtonClick(object data)
		{
			GameObject gameObject = (GameObject) data;
			foreach(ItemController itemController in m_itemController)
			{
				if (gameObject == itemController.MainButton)
				{
					buyItem(itemController, false);
					break;
				}
			}
		}
		
		//
		// Popup Callbacks
		//
		void onInfoPopupClosed()
		{
			//nothing to do
		}
		
		/// <summary>
		/// Does nothing, but other callbacks call it first.
		/// </summary>
		void onPopupClosed(Engine.PopupLayer.EResult result, object data)
		{
			//nothing to do
		}
		
		/// <summary>
		/// On Yes, the store closes and the backdrop is disposed right away, since Destroy is
		/// deferred, before the rank upgrade flow is invoked.
		/// </summary>
		void onNoCommandRank(Engine.PopupLayer.EResult result, object data)
		{
			onPopupClosed(result, data);

			if (result == Engine.PopupLayer.EResult.Yes)
			{
				OnStoreClose(null);
				disposeBackground();
				world.WorldDispatcher.instance.OnUpgradeRank.Invoke();
			}
		}

		/// <summary>
		/// Purchase flow for one row. It asks first about a duplicate boost, then opens promos,
		/// credits gifts directly, queries boosts, and sends teleport, wall and amount items
		/// through player.buy. Other items are placed at once near the screen centre. Failed canBuy
		/// checks show an error popup.
		/// </summary>
		void buyItem(ItemController itemController, bool ignoreDupes)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			settings.ObjectTemplate template = settings.ObjectTemplate.getActualTemplate(itemController.template);

			bool isFreeGift = player.Gifts.getPending(template.Id, true) > 0;

			// The duplicate query is skipped for gifts and when ignoreDupes is true, as on the
			// retry after buying resources.
			if (isFreeGift == false && ignoreDupes == false && template.isBoost() && player.Boosts.validForAdd(template.Id) == false)
			{
				//have to ask the player if they want to stagger their boost
				Engine.LayerManager.Current.addLayer(new Engine.PopupLayer(Localizer.lookup("notices:boost_duplicateQuery"),
						Engine.PopupLayer.EType.YesNo, onDuplicateBoostQuery, itemController));
				return;
			}

			bool checkCap = false; // For now, ignore population cap

			if (template.isPromo())
			{
				OnStoreClose(null);
				template.openPromo();
			}
			else
			{
				Player.EBuyResult buyResult = player.canBuy(template, checkCap);
				if (buyResult == Player.EBuyResult.Success)
				{
					// A gift is consumed and reported as a success without calling player.buy.
					if (isFreeGift)
					{
						player.Gifts.removePending(template.Id, true);
						onBuyResult(Player.EBuyResult.Success, template.Id, itemController);
					}
					else
					{
						m_buildPosition = Vector3.zero;
						
						bool teleportOnBuy = template.Unlock != null;
						bool isWall = template.isWall();
            
						if(template.isBoost())
						{
							Engine.LayerManager.Current.addLayer(new Engine.PopupLayer(Localizer.lookup("notices:boost_influenceQuery"),
								Engine.PopupLayer.EType.YesNo, onPurchaseBoostQuery, itemController));
						}
						else if (teleportOnBuy || isWall || template.hasAmounts())
						{
							player.buy(template, false, onBuyResult, itemController, false, null, "build_menu");
						}
						else
						{
							Quaternion rotation = startingRotation(player);
							
							// Takes the ground point under the screen centre and searches for a
							// clear area for the template's size; zero means none was found, so
							// the store stays open.
							m_buildPosition = utils.GroundUtils.getGroundPosition(new Vector3(Screen.width * 0.5f,Screen.height * 0.5f,0));
							m_buildPosition = utils.GroundUtils.getClearAreaForBuild(m_buildPosition, template, rotation, template.Size);
							
							if(m_buildPosition == Vector3.zero)
							{
								return;
							}
							
							placeStructure(player, template);
						}
					}
				}
				else
				{
					displayErrorPopup(template, buyResult, itemController);
				}
			}
		}
		
		/// <summary>
		/// Buildings face 180 degrees, or 270 on a rotated map tile.
		/// </summary>
		private Quaternion startingRotation(Player player)
		{
			float rotationY = !settings.TerrainTileTemplate.isRotated(player.MapIndex) ? 180f : 270f;
			return Quaternion.Euler(0.0f, rotationY, 0.0f);
		}
		
		/// <summary>
		/// Spawns the structure with a fresh object id at the chosen spot, closes the store, then
		/// replaces all world layers with the ObjectPlaced layer.
		/// </summary>
		private void placeStructure(Player player, settings.ObjectTemplate template)
		{
			int id = Engine.ObjectManager.instance.nextId();
			Quaternion rotation = startingRotation(player);
			
			GameObject building = units.UnitFactory.CreateHomeStructure(template.Id, id, m_buildPosition, rotation);
			
			OnStoreClose(null);
			
			WorldInstance.LayerManager.removeAll();
			WorldInstance.LayerManager.addLayer(new world.ObjectPlaced(building, m_buildPosition, Vector2.zero));
		}
		
		/// <summary>
		/// Runs after the boost confirmation; Yes buys the row's template with onBuyResult as the
		/// callback.
		/// </summary>
		void onPurchaseBoostQuery(Engine.PopupLayer.EResult result, object data)
		{
			if (result == Engine.PopupLayer.EResult.Yes)
			{
				ItemController itemController = data as ItemController;
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				player.buy(itemController.template, false, onBuyResult, itemController, false, null, "build_menu");
			}
		}
		
		/// <summary>
		/// Anything but Success is ignored and the store stays open. On success it removes
		/// inventory listed in Remove and logs the purchase. It credits resources, a boost, or
		/// inventory (bundle size, or 1 when BundleSize is 0) and saves. It then opens wall
		/// painting or the starting layer and closes.
		/// </summary>
		void onBuyResult(Player.EBuyResult buyResult, string itemId, object data)
		{
			if (buyResult == Player.EBuyResult.Success)
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				
				ItemController itemController = (ItemController)data;
				settings.ObjectTemplate template = itemController.template;
				bool teleportOnBuy = template.Unlock != null;
				bool isWall = template.isWall();

				removeRemove(itemController.template);

				utils.StatsManager.shop("build", "purchase", itemId);

				if (template.hasAmounts())
				{
					player.boughtResources(template);
					UserSerialization.save();
				}
				else if (template.isBoost())
				{
					player.Boosts.add(template.Id);
					UserSerialization.save();
				}
				else if (teleportOnBuy || isWall)
				{
					if(isWall)
					{
						player.NewsData.invalidateEntry(NewsCategory.NewBuilding, template.Id);
						player.NewsData.invalidateEntry(NewsCategory.MoreOfABuilding, template.Id);
						world.WorldDispatcher.instance.OnNewItemsUpdated.Invoke();
					}
					
					int bundleSize = itemController.template.BundleSize;
					player.addToInventory(itemController.template.Id, bundleSize != 0 ? bundleSize : 1);
					UserSerialization.save();
				}

				if(isWall)
				{
					WallPaintingContextMenu.STARTING_TYPE = settings.UpgradeMatrix.getRoot(itemController.template.Id);
					world.wall.Base.CreateWallPaintingLayers();
				}
				else
				{
					world.WorldDispatcher.instance.OnSetStartingLayer.Invoke();
				}
				OnStoreClose(null);
			}
		}

		/// <summary>
		/// Maps a failed canBuy result to a popup; results not listed here show nothing.
		/// </summary>
		void displayErrorPopup(settings.ObjectTemplate template, Player.EBuyResult buyResult, ItemController itemController)
		{
			if (buyResult == Player.EBuyResult.NoCash)
			{
				int[] missingResources = template.Cost();
				// The full template cost is passed to the resource purchase screen, whose success
				// callback retries the buy.
				ui.PurchaseResourcesController.Create(
						missingResources,
						"notices:buildmenu_noCash",//popup copy
						onPurchasedResources, itemController,
						"buildMenu",//source
						gameObject,
						new List<Camera> { utils.NGUIUtils.UiCam },
						null);
			}
			else if(buyResult == Player.EBuyResult.NoCap)
			{
				capLockedErrorPopup(template);
			}
			else if (buyResult == Player.EBuyResult.PurchaseFailed)
			{
				WorldInstance.LayerManager.addLayer(
						new Engine.PopupLayer(Platform.PurchaseManager.lastTransactionFailureMessage,
								Engine.PopupLayer.EType.Ok, onPopupClosed));
			}
			else if (buyResult == Player.EBuyResult.NoCommandRank)
			{
				Engine.GenericPopupLayer layer = Engine.GenericPopupLayer.createShowMePopup(
						Localizer.lookup("notices", "buildmenu_noCommandRank"), onNoCommandRank);

				layer.Header = Localizer.lookup("notices","buildmenu_noCommandRankHeader");
				layer.Icon = "ic_CommandRank";
				layer.Target = gameObject;
				layer.AdditionalCameras = additionalCameras();
				layer.AdditionalCameras.Add(utils.NGUIUtils.UiCam);
				
				Engine.LayerManager.Current.addLayer(layer);
			}
		}

		/// <summary>
		/// Yes rechecks canBuy with the cap check on. On success it goes straight to the boost
		/// confirmation; otherwise the matching error popup shows.
		/// </summary>
		void onDuplicateBoostQuery(Engine.PopupLayer.EResult result, object data)
		{
			if (result == Engine.PopupLayer.EResult.Yes)
			{
				ItemController itemController = data as ItemController;
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				Player.EBuyResult buyResult = player.canBuy(itemController.template, true);
				if (buyResult == Player.EBuyResult.Success)
				{
					onPurchaseBoostQuery(Engine.PopupLayer.EResult.Yes, data);
				}
				else
				{
					displayErrorPopup(itemController.template, buyResult, itemController);
				}
			}
		}

		private List<Camera> additionalCameras()
		{
			GameObject itemView = utils.NGUIUtils.ItemCamera();
			
			List<Camera> list = null;
			// The item camera is returned only while its object is active; otherwise the result is
			// an empty list.
			if(itemView.activeSelf != false)
			{
				list = new List<Camera>();
				list.Add(itemView.camera);
			}
			// Callers add the UI camera to the result, so an empty list is returned rather than
			// null.
			return list ?? new List<Camera>();
		}

		/// <summary>
		/// With a capping requirement, it shows a show-me popup whose data is the capping
		/// structure. Without one, it shows an OK popup. Either message switches to its multiple
		/// variant, naming the first other capped template, when one exists.
		/// </summary>
		void capLockedErrorPopup(settings.ObjectTemplate template)
		{
			string capLockingTemplateId = settings.CapTemplate.getRequirementForPurchase(template);
			var paramsDict = new Dictionary<string, string> { { "item", template.Name } };

			// Receives getIcon's format flag, which is not used here.
			bool unused = false;
			if (capLockingTemplateId != null)
			{
				string sCap = "buildmenu_noCap";
				settings.ObjectTemplate requireCapStructure = settings.ObjectTemplate.Templates[capLockingTemplateId];
				paramsDict["cap"] = requireCapStructure.Name;
				List<string> list = settings.CapTemplate.getOtherCappedTemplates(template);
				if (list.Count > 0)
				{
					settings.ObjectTemplate otherStructureCap = settings.ObjectTemplate.getTemplate(list[0]); 
					paramsDict["item2"] = otherStructureCap.Name;
					sCap = "buildmenu_noCapMultiple";
				}
				
				Engine.GenericPopupLayer layer = Engine.GenericPopupLayer.createShowMePopup(
						Localizer.lookup("notices", sCap, paramsDict), onCapErrorQuery, requireCapStructure);
				
				layer.Icon = settings.CapTemplate.getIcon(requireCapStructure, ref unused);
				layer.Header = Localizer.lookup("notices","buildmenu_noCapHeader");
				layer.Target = gameObject;
				layer.AdditionalCameras = additionalCameras();
				layer.AdditionalCameras.Add(utils.NGUIUtils.UiCam);
				WorldInstance.LayerManager.addLayer(layer);
			}
			else
			{
				string sCap = "buildmenu_noCapFinal";
				List<string> list = settings.CapTemplate.getOtherCappedTemplates(template);
				if (list.Count > 0)
				{
					settings.ObjectTemplate otherStructureCap = settings.ObjectTemplate.getTemplate(list[0]); 
					paramsDict["item2"] = otherStructureCap.Name;
					sCap = "buildmenu_noCapFinalMultiple";
				}
				
				Engine.PopupLayer layer = new Engine.PopupLayer(
						Localizer.lookup("notices", sCap, paramsDict), Engine.PopupLayer.EType.Ok, onPopupClosed);
				layer.Header = Localizer.lookup("notices","buildmenu_noCapHeader");
				layer.Icon = settings.CapTemplate.getIcon(template, ref unused);
				layer.Target = gameObject;
				layer.AdditionalCameras = additionalCameras();
				layer.AdditionalCameras.Add(utils.NGUIUtils.UiCam);
				WorldInstance.LayerManager.addLayer(layer);
			}
		}
		
		/// <summary>
		/// On Yes, it looks for an existing object of the capping template's root and pans to it.
		/// Otherwise it checks the parent: when the parent is the template itself, OnClick is sent
		/// to the matching tab button; else it pans to a parent object if one exists, and does
		/// nothing if none.
		/// </summary>
		void onCapErrorQuery(Engine.PopupLayer.EResult result, object data)
		{
			if (result == Engine.PopupLayer.EResult.Yes)
			{
				settings.ObjectTemplate template = (settings.ObjectTemplate)data;

				//
				// Check for structures associated with this template
				//
				string root = settings.UpgradeMatrix.getRoot(template.Id);

				// First check for a building of the same type
				GameObject cappingObject = Engine.ObjectManager.instance.getObject(root, true);
				if (cappingObject != null)
				{
					//pan to that structure
					OnStoreClose(null);
					Engine.LayerManager.Current.addLayer(new world.tutorial.TutorialPanToStructure(cappingObject, new combat.Idle(), false));
				}
				else
				{
					// Next check for a parent
			        string parent = settings.UpgradeMatrix.getParent(template.Id);

					if(parent == template.Id)
					{
						// The parent is the same and there are none of them.
						// go to the tab instead
						foreach (TabController tabController in m_tabControllers)
						{
							if (tabController.tab.Name == template.Tab)
							{
								tabController.button.SendMessage("OnClick");
								break;
							}
						}
					}
					else
					{
						//pan to the structures higher in the matrix
						cappingObject = Engine.ObjectManager.instance.getObject(parent, true);

						if (cappingObject != null)
						{ 
							OnStoreClose(null);
							Engine.LayerManager.Current.addLayer(new world.tutorial.TutorialPanToStructure(cappingObject, new combat.Idle(), false));
						}
					}
				}
			}
		}

		/// <summary>
		/// A successful resource purchase refreshes costs and retries the buy with ignoreDupes
		/// true.
		/// </summary>
		void onPurchasedResources(ui.PurchaseResourcesController.EResult result, object data)
		{
			onPopupClosed(Engine.PopupLayer.EResult.Ok, null);
			
			if (result == ui.PurchaseResourcesController.EResult.Success)
			{
				updateCosts();
				
				buyItem(data as ItemController, true);
			}
		}

		/// <summary>
		/// Removes every copy of the template's Remove item from inventory; for example, a count of
		/// 3 removes 3, and 0 removes nothing.
		/// </summary>
		private void removeRemove(settings.ObjectTemplate template)
		{
			if (template.Remove != null)
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				int count = player.inventoryCount(template.Remove);
				if (count > 0)
				{
					player.removeFromInventory(template.Remove, count);
				}
			}
		}
	}
}
