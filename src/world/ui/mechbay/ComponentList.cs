/*
 * Builds and runs a scrolling list of mech components for a loadout screen, grouped by type, with
 * pop-up option panels for a stored item, the equipped item and a locked slot. updateComponents
 * rebuilds m_rows from the current storage (owned Inventory or Store, swapped by the two tabs) for
 * Weapon, Ability, Frame and Core. It records each type's scroll offset and item count, and the
 * wrap content pulls rows through onUpdateItem. Click handlers create and dispose the three
 * ComponentOptions panels, which share m_mech, m_storage and the selected templates, and the panel
 * buttons lead to the storage action, unequipping, research or selling. setCurrentRig must run
 * before update, the click handlers or dispose, because m_mech and m_rows are first set there;
 * UIDispatcher events rebuild the list or clear the selection until dispose unsubscribes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using settings;
using rpc;
using Engine;
using Engine.audio;
using utils;
using ui.mechbay;
using UI;

namespace world.ui.mechbay
{
	public class ComponentList
	{
		/// <summary>
		/// Chooses which of the two scroll views the list uses; the constructor destroys the other
		/// one if it is present.
		/// </summary>
		public enum Topic
		{
			Loadout = 0,
			LoadoutPvP = 1
		}
		
		/// <summary>
		/// Name given to every effect object that addRarityFX creates.
		/// </summary>
		public const string RARITY_MODEL_NAME = "RARITY_MODEL";
		
		private const float DEFAULT_PAN_SPEED = 6.0f;
		private const string SCROLL_VIEW_LOADOUT = "Scroll View Components";
		private const string SCROLL_VIEW_PVP = "Scroll View Components PVP";
		
		/// <summary>
		/// Scroll offset (rows before it × item size) where each type's block begins.
		/// updateComponents rebuilds it and records an entry for every type, including empty ones.
		/// </summary>
		private Dictionary<string,float> m_typeOffsets;
		/// <summary>
		/// Number of components the current storage returned for each type, read by
		/// panStorageToEndOf.
		/// </summary>
		private Dictionary<string,int> m_typeCounts;
		/// <summary>
		/// For each mech id, the types whose "more" row was clicked. It is never rebuilt, so an
		/// expanded type stays expanded across rebuilds and rig switches.
		/// </summary>
		private Dictionary<string,HashSet<string>> m_showMore;
		/// <summary>
		/// Header, item, blank and more rows in display order; the wrap content's logical index is
		/// an index into this list.
		/// </summary>
		private List<Row> m_rows;
		private Mech m_mech;
		private GameObject m_parent;
		private sw_UIWrapContent m_wrap;
		private UIScrollView m_scrollView;
		private Storage m_storage;
		
		/// <summary>
		/// Each panel field is null while its panel is not shown, and the dispose* methods destroy
		/// the panel and null the field.
		/// </summary>
		private ComponentOptions m_storageOptions;
		private ComponentOptions m_equippedOptions;
		private ComponentOptions m_slotOptions;
		private ComponentTemplate m_storageTemplate;
		private ComponentTemplate m_equippedTemplate;
		/// <summary>
		/// Slot type of the open slot panel, read by onResearchSlot and cleared by
		/// disposeSlotOptions.
		/// </summary>
		private string m_slot;
		
		/// <summary>
		/// Countdown in seconds until the next periodic row update.
		/// </summary>
		private float m_updateTimeout;
		/// <summary>
		/// Base scroll position that panStorage adds to every offset and uses as the lower clamp.
		/// </summary>
		private float m_scrollPosition;
		private string m_scrollViewName;
		/// <summary>
		/// Type the list pans to after a rebuild; when it is null, addComponents picks the first
		/// non-empty type and updateComponents falls back to Weapon.
		/// </summary>
		private string m_currentType;
		
		// -----------------------------------------------------------------
		public ComponentList(GameObject parent, Topic topic, bool enterInventory, ComponentTemplate enterTemplate)
		{
			m_parent = parent;
			m_showMore = new Dictionary<string, HashSet<string>>();
			// Only the scroll view that matches the topic is kept; the other is destroyed at once,
			// before the lookup of the kept one.
			if(topic == Topic.LoadoutPvP)
			{
				m_scrollViewName = SCROLL_VIEW_PVP;
				removeIfExists(SCROLL_VIEW_LOADOUT);
			}
			else
			{
				m_scrollViewName = SCROLL_VIEW_LOADOUT;
				removeIfExists(SCROLL_VIEW_PVP);
			}
			Transform t = UnityUtils.getTransform(parent, m_scrollViewName);
			m_scrollView = t.GetComponent<UIScrollView>();
			// Wide screens get a smaller base scroll position than other screens.
			if(ClientSettings.isWideScreen())
			{
				m_scrollPosition = 184.0f;
			}
			else
			{
				m_scrollPosition = 248.0f;
			}
			t = UnityUtils.getTransform(t.gameObject,"UIWrap Content");
			// The starting tab decides the storage: Inventory for owned items, Store otherwise.
			// onTab1 and onTab2 replace it later.
			if(enterInventory)
			{
				m_storage = new Inventory(null, null);
			}
			else
			{
				m_storage = new Store(null, null);
			}
			// setCurrentRig resets this to null before it rebuilds.
			if(enterTemplate != null)
			{
				m_currentType = enterTemplate.Type;
			}
			else
			{
				m_currentType = "Weapon";
			}
			// The wrap content calls onUpdateItem to fill its items. Indices run downward from
			// maxIndex 0, and updateComponents later sets minIndex to -(rows - 1).
			m_wrap = t.GetComponent<sw_UIWrapContent>();
			m_wrap.OnUpdateItem = onUpdateItem;
			m_wrap.enabled = true;
			m_wrap.cullContent = false;
			m_wrap.minIndex = -50;
			m_wrap.maxIndex = 0;
			// Each tab swaps the storage and rebuilds through setCurrentRig.
			NGUIUtils.setClick(parent, "Tab 1", onTab1);
			NGUIUtils.setClick(parent, "Tab 2", onTab2);
			t = UnityUtils.getTransform(parent,"Tab 1");
			UIToggle toggle = t.GetComponent<UIToggle>();
			// Tab 1's toggle shows whether the list opened on owned items. Both badges start
			// hidden until updateTabBadges runs.
			toggle.value = enterInventory;
			NGUIUtils.setLabel(t.gameObject, "Label Tab", Localizer.lookup("ui", "loadoutTabOwned"));
			t = UnityUtils.getTransform(t.gameObject, "Badge");
			t.gameObject.SetActive(false);
			t = UnityUtils.getTransform(parent,"Tab 2");
			if(!enterInventory)
			{
				// When the list opens on the store, Tab 2's toggle is switched on through
				// enableToggle after a 0.1 second delay instead of here.
				ProcessManager.instance.addCallback(0.1f, enableToggle, t);
			}
			NGUIUtils.setLabel(t.gameObject, "Label Tab", Localizer.lookup("ui", "loadoutTabStore"));
			t = UnityUtils.getTransform(t.gameObject, "Badge");
			t.gameObject.SetActive(false);
			// dispose removes both handlers; until then the dispatcher holds delegates bound to
			// this instance.
			UIDispatcher.Instance.OnMechLoadoutChanged += onMechLoadoutChanged;
			UIDispatcher.Instance.OnFullScreenOpened += onFullScreenOpened;
		}
		
		// -----------------------------------------------------------------
		private static float m_temporalOffset = 0;
		/// <summary>
		/// Instantiates the FX prefab for the template's rarity (a null rarity counts as "common")
		/// under parent, with the given scale and layer, and returns null if that rarity has no FX.
		/// A rarity missing from ClientSettings.Rarities throws from the dictionary indexer. Each
		/// effect created advances the shared static m_temporalOffset by 0.7, wrapped back below 1,
		/// so successive effects get 0, 0.7, 0.4, 0.1, 0.8 and so on.
		/// </summary>
		public static GameObject addRarityFX(Transform parent, ComponentTemplate template, float scale, int layer)
		{
			string rarity = template.Rarity == null ? "common" : template.Rarity;
			ClientSettings.Rarity rarityVals = ClientSettings.Rarities[rarity];
			if(rarityVals.FX != null)
			{
				UnityEngine.Object prefab = TemplateCache.getTemplate(rarityVals.FX);
				GameObject go = (GameObject)GameObject.Instantiate(prefab);
				go.name = RARITY_MODEL_NAME;
				UnityUtils.SetLayer(go, layer);
				go.transform.parent = parent;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one * scale;
			
				SetRenderQueue renderQueue = go.AddComponent<SetRenderQueue>();
				renderQueue.IncrementDepth = true;
				renderQueue.QueueDepth = 3500;
			
				// The Gradient child is used without a null check, so the prefab must contain it.
				Transform t = UnityUtils.getTransform(go, "Gradient");
				UnityUtils.SetLUTOnMesh(t.gameObject, rarityVals.LUT, 0.25f, m_temporalOffset);
				
				// The HexMesh child is optional.
				t = UnityUtils.getTransform(go, "HexMesh");
				if(t != null)
				{
					UnityUtils.SetLUTOnMesh(t.gameObject, rarityVals.LUT, 0.5f, m_temporalOffset);
				}
				m_temporalOffset += 0.7f;
				if(m_temporalOffset > 1.0f)
					m_temporalOffset -= 1.0f;
				
				return go;
			}
			return null;
		}
		
		// -----------------------------------------------------------------
		public void dispose()
		{
			// m_rows is iterated without a null check, so a list must already have been built.
			// Panel Destroy calls are deferred, while the item children are removed immediately.
			UIDispatcher.Instance.OnMechLoadoutChanged -= onMechLoadoutChanged;
			UIDispatcher.Instance.OnFullScreenOpened -= onFullScreenOpened;
			disposeItems();
			foreach(Row row in m_rows)
			{
				row.dispose();
			}
			disposeStorageOptions();
			disposeEquippedOptions();
			disposeSlotOptions();
			m_rows = null;
			m_mech = null;
			m_wrap = null;
			m_storageTemplate = null;
			m_equippedTemplate = null;
		}
		
		// -----------------------------------------------------------------
		public void removeIfExists(string name)
		{
			// DestroyImmediate removes the object at once instead of at the end of the frame.
			Transform transform = UnityUtils.getTransform(m_parent, name);
			if(transform != null)
			{
				GameObject.DestroyImmediate(transform.gameObject);	
			}
		}
		
		// -----------------------------------------------------------------
		public GameObject ScrollObject
		{
			get
			{	 
				return m_scrollView.gameObject;	
			}
		}
		
		// -----------------------------------------------------------------
		private void disposeItems()
		{
			// Destroys every grandchild of the wrap and keeps the item transforms themselves. It
			// always takes child 0 because DestroyImmediate detaches the child at once and lowers
			// childCount.
			foreach(Transform t in m_wrap.gameObject.transform)
			{
				while(t.childCount > 0)
				{
					GameObject go = t.GetChild(0).gameObject;
					GameObject.DestroyImmediate(go);
				}
			}
		}
		
		// -----------------------------------------------------------------
		private void updateTabBadges(Mech mech)
		{
			// Tab 1 counts new inventory items and Tab 2 counts new rig components; every caller
			// passes m_mech as the mech.
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			Transform t;
			t = UnityUtils.getTransform(m_parent, "Tab 1");
			updateTabBadge(t, player.NewsData.getCount(NewsCategory.NewInventoryItem, m_mech));
			t = UnityUtils.getTransform(m_parent, "Tab 2");
			updateTabBadge(t, player.NewsData.getCount(NewsCategory.NewRigComponent, mech));
		}
		
		// -----------------------------------------------------------------
		private void updateTabBadge(Transform tabTrans, int count)
		{
			Transform badge = UnityUtils.getTransform(tabTrans.gameObject, "Badge");
			// A count of zero or less hides the badge. "F0" prints the count with no decimals.
			if(count > 0)
			{
				badge.gameObject.SetActive(true);
				NGUIUtils.setLabel(badge.gameObject, "Label", count.ToString("F0"));
			}
			else
			{
				badge.gameObject.SetActive(false);
			}
		}
		
		// -----------------------------------------------------------------
		public void update(float time)
		{
			// The timeout is raised by 1.5 instead of reset, which keeps the cadence. For example,
			// a timeout of 0.2 and a frame time of 0.5 give -0.3, then 1.2. One call runs the row
			// updates at most once, however large the frame time is.
			m_updateTimeout -= time;
			if(m_updateTimeout <= 0)
			{
				m_updateTimeout += 1.5f;
				foreach(Row row in m_rows)
				{
					row.update();
				}
			}
		}
		
		// -----------------------------------------------------------------
		public void showMore(string type)
		{
			// Marks the type as expanded for this mech, rebuilds without resetting the position,
			// then pans to the end of that type's block so the new items come into view.
			if(!m_showMore.ContainsKey(m_mech.Id))
			{
				m_showMore[m_mech.Id] = new HashSet<string>();
			}
			m_showMore[m_mech.Id].Add(type);
			updateComponents(false);
			panStorageToEndOf(type, DEFAULT_PAN_SPEED);
		}
		
		// -----------------------------------------------------------------
		public void setCurrentRig(Mech mech)
		{
			// Closes the storage and equipped panels and clears m_currentType, so the rebuild pans
			// to the first non-empty type. It then clears the row selection and the equipped-slot
			// highlight.
			m_mech = mech;
			disposeStorageOptions();
			disposeEquippedOptions();
			m_currentType = null;
			updateComponents(true);
			deselectAll();
		}
		
		// -----------------------------------------------------------------
		private void enableToggle(object data)
		{
			// The callback data must be the Transform of an object that carries a UIToggle.
			UIToggle t = (data as Transform).GetComponent<UIToggle>();
			t.value = true;
		}
		
		// -----------------------------------------------------------------
		private void deselect()
		{
			foreach(Row row in m_rows)
			{
				row.deselect();
			}
		}
		
		// -----------------------------------------------------------------
		private void panStorageTo(string type, float speed)
		{
			if(m_typeOffsets.ContainsKey(type))
			{
				panStorage(type, m_typeOffsets[type], speed);
			}
		}
		
		// -----------------------------------------------------------------
		private void panStorageToEndOf(string type, float speed)
		{
			if(m_typeOffsets.ContainsKey(type))
			{
				float offset = m_typeOffsets[type];
				// Items sit three to a row. For example, 7 components at offset 120 with itemSize
				// 100 give ceil(7/3) = 3, so the target is 420.
				float rows = (float)m_typeCounts[type] / 3.0f;
				rows = Mathf.Ceil(rows);
				offset += rows * m_wrap.itemSize;
				panStorage(type, offset, speed);
			}
		}
		
		// -----------------------------------------------------------------
		private void panStorage(string type, float offset, float speed)
		{
			if(m_typeOffsets.ContainsKey(type))
			{
				// Clamps the target between the base position and the bottom of the content. For
				// example, 20 rows of 100, a clip height of 600 and a base of 248 give a max of
				// 2000 - 600 + 248 = 1648. If the content is shorter than the panel, max falls
				// below the base and the lower clamp wins.
				offset += m_scrollPosition;
				float max = m_rows.Count * m_wrap.itemSize;
				max -= m_scrollView.panel.baseClipRegion.w;
				max += m_scrollPosition;
				offset = Mathf.Min(max, offset);
				offset = Mathf.Max(m_scrollPosition, offset);
				NGUIUtils.pan(m_wrap.transform, new Vector3(0, offset, 0), speed);	
			}
		}
		
		// -----------------------------------------------------------------
		private void onTab1()
		{
			// Swaps in a fresh Inventory and rebuilds; setCurrentRig also clears the selection and
			// the current type.
			m_storage = new Inventory(null, null);
			setCurrentRig(m_mech);
		}
		
		// -----------------------------------------------------------------
		private void onTab2()
		{
			// Same as onTab1, but with a Store.
			m_storage = new Store(null, null);
			setCurrentRig(m_mech);
		}
		
		// -----------------------------------------------------------------
		private void deselectAll()
		{
			// Passing an empty string tells listeners that no equipped slot is selected.
			deselect();
			UIDispatcher.Instance.OnEquippedComponentSelected(string.Empty);
		}
		
		// -----------------------------------------------------------------
		private void onFullScreenOpened()
		{
			// A full-screen view opening is treated like a background click, which closes all
			// panels.
			backgroundClicked();
		}
		
		// -----------------------------------------------------------------
		public void backgroundClicked()
		{
			// Closes all three panels and clears every selection.
			disposeStorageOptions();
			disposeEquippedOptions();
			disposeSlotOptions();
			deselectAll();
		}
		
		// -----------------------------------------------------------------
		public void equippedTemplateClicked(ComponentTemplate template)
		{
			// Clicking the equipped item of the type whose panel is already open closes that
			// panel; the check compares Type, not Id. Any other click opens the panel with an
			// unequip button, makes the type current and pans to it.
			disposeStorageOptions();
			disposeSlotOptions();
			deselect();
			if(m_equippedOptions != null && m_equippedOptions.Template.Type == template.Type)
			{
				disposeEquippedOptions();
			}
			else
			{
				createEquippedOptions(template, true);
				m_currentType = template.Type;
				panStorageTo(template.Type, DEFAULT_PAN_SPEED);
			}
		}

		// -----------------------------------------------------------------
		public void slotTypeClicked(string type)
		{
			// If the equipped panel is open, this click only closes it; otherwise a running slot
			// upgrade may open its helper. In both cases the type becomes current and the list
			// pans to it.
			disposeStorageOptions();
			disposeSlotOptions();
			deselect();
			if(m_equippedOptions != null)
			{
				disposeEquippedOptions();
			}
			else
			{
				checkForRunningResearch(type);
			}
			m_currentType = type;
			panStorageTo(type, DEFAULT_PAN_SPEED);
		}
		
		// -----------------------------------------------------------------
		private bool checkForRunningResearch(string type)
		{
			// Returns true when this mech's slot upgrade for the type has time remaining, and then
			// opens the upgrade helper at slot level minus one. On completion the helper finishes
			// the research; an unlock raises a loadout change, which rebuilds the list.
			BalanceSettings.LoadoutSlot slot = BalanceSettings.getLoadoutSlot(type);
			float percent = 0;
			long timeRemaining = 0;
			slot.getRemainingUpgradeTime(m_mech.Id, type, ref timeRemaining, ref percent);
			bool running = timeRemaining > 0;
			if(running)
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				int level = player.MechData.getComponentSlotLevel(m_mech.Id, Player.getComponentTypeIndex(type)) - 1;
				ComponentSlotUpgradeHelper.HelperData data = new ComponentSlotUpgradeHelper.HelperData();
				data.Slot = slot;
				data.LevelIndex = level;
				data.Mech = m_mech;
				data.MechAvailable = true;
				data.SlotAvailable = true;
				data.TypeUnlocked = true;
				ComponentSlotUpgradeHelper helper = new ComponentSlotUpgradeHelper(data);
				helper.OnComplete = () => { onResearchFinished(slot, m_mech.Id, level); };
				helper.OnUnlock = onBribed;
				helper.activateComponentSlot();
			}
			return running;
		}

		// -----------------------------------------------------------------
		public void lockedSlotTypeClicked(string type)
		{
			// Unlike slotTypeClicked, a running upgrade ends the handling here. A second click on
			// the same slot type closes the slot panel, and any other click opens a new one.
			disposeStorageOptions();
			deselect();
			if(m_equippedOptions != null)
			{
				disposeEquippedOptions();
			}
			else
			{
				if(checkForRunningResearch(type))
				{
					return;
				}
			}
			if(m_slotOptions != null && m_slotOptions.SlotType == type)
			{
				disposeSlotOptions();
			}
			else
			{
				createSlotOptions(type);
			}
		}
		
		// -----------------------------------------------------------------
		public void storageClicked(ComponentTemplate template, GameObject panel)
		{
			// templateChanged is true when no storage panel was open before this click. Clicking
			// the same template Id again closes both panels.
			bool templateChanged = m_storageOptions == null;
			disposeSlotOptions();
			if(m_storageOptions != null && m_storageOptions.Template.Id == template.Id)
			{
				//user clicked again, toggle off
				disposeStorageOptions();
				disposeEquippedOptions();
				UIDispatcher.Instance.OnEquippedComponentSelected(string.Empty);
			}
			else
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				//Do new item commit
				bool didCommit = false;
				if(m_storage.isInventory)
				{
					player.NewsData.invalidateEntry(NewsCategory.NewInventoryItem, template.Id);
					didCommit = true;
				}
				else if(!m_storage.isInventory)
				{
					// Store news entries are keyed by the template id followed by the mech id.
					player.NewsData.invalidateEntry(NewsCategory.NewRigComponent, template.Id + m_mech.Id);
					didCommit = true;
				}
				if(didCommit)
				{
					// Both lookups use the NewInventoryItem category. The "Label New" marker
					// follows the key that matches the current storage: template id for Inventory,
					// template id plus mech id for Store.
					bool storageHasValidEntry = player.NewsData.hasValidEntry(NewsCategory.NewInventoryItem, template.Id, player);
					bool playerInventoryHasValidEntry = player.NewsData.hasValidEntry(NewsCategory.NewInventoryItem, template.Id + m_mech.Id, player);
					bool clickedInventory = m_storage.isInventory ? storageHasValidEntry : playerInventoryHasValidEntry;
					Transform label = UnityUtils.getTransform(panel, "Label New");
					label.gameObject.SetActive(clickedInventory);
					updateTabBadges(m_mech);
					if(UIDispatcher.Instance.OnComponentSelected != null)
					{
						UIDispatcher.Instance.OnComponentSelected(m_mech.Id);
					}
				}
				//refresh
				disposeStorageOptions();
				m_storageTemplate = template;
				m_storageOptions = ComponentOptions.CreateComponentOptions(m_mech, template);
				m_storageOptions.Header = template.Name; 
				m_storageOptions.Offset.x = 195.0f;
				m_storageOptions.Offset.y = 255.0f;
				
				// Buttons are filled in order: the storage action always takes the first, research
				// follows when the template is cert-locked or needs a higher slot level, then sell
				// follows when the storage returns a sell cost. For example, with no research
				// button the sell handler goes on OnButton2, and otherwise on OnButton3.
				int buttonIdx = 0;
				m_storageOptions.ButtonLabels[buttonIdx] = m_storage.getButtonLabel(buttonIdx, template, m_mech);
				m_storageOptions.ButtonCosts[buttonIdx] = m_storage.getCost(template);
				m_storageOptions.ButtonXP[buttonIdx] = m_storage.getRequiredXP(template);
				m_storageOptions.OnButton1 = onStorage;
				buttonIdx++;
				
				if(template.isCertLocked(m_mech.Id) || template.RequiredSlotLevel > player.MechData.getComponentSlotLevel(m_mech.Id, Player.getComponentTypeIndex(template.Type)))
				{
					m_storageOptions.ButtonLabels[buttonIdx] = Localizer.lookup("ui", "mechbayContext_research");
					m_storageOptions.OnButton2 = onResearch;
					buttonIdx++;
				}

				int[] sellCost = m_storage.getSellCost(m_storageTemplate);
				if(sellCost != null)
				{
					m_storageOptions.ButtonLabels[buttonIdx] = Localizer.lookup("ui", "sellComponent");
					if(buttonIdx == 1)
					{
						m_storageOptions.OnButton2 = onSalvage;
					}
					else
					{
						m_storageOptions.OnButton3 = onSalvage;
					}
					buttonIdx++;
				}
				
				// If this type is equipped, the equipped panel opens beside the storage panel as a
				// comparison, with no buttons. It is only recreated when no storage panel was open
				// before, or when the open equipped panel shows another type. With nothing
				// equipped, the equipped panel is closed.
				Dictionary<string,ComponentTemplate> loadout = player.getMechLoadout(m_mech, false, false);
				ComponentTemplate equippedTemplate = null;
				if(loadout.TryGetValue(template.Type, out equippedTemplate))
				{
					if(templateChanged || m_equippedOptions == null || m_equippedOptions.Template.Type != template.Type)
					{
						createEquippedOptions(equippedTemplate, false);
						UIDispatcher.Instance.OnEquippedComponentSelected(template.Type);
					}
				}
				else
				{
					disposeEquippedOptions();
					UIDispatcher.Instance.OnEquippedComponentSelected(string.Empty);
				}

				// With nothing equipped, stats are compared against the template's
				// createBaseForCompare result.
				if(equippedTemplate == null)
				{
					equippedTemplate = template.createBaseForCompare();
				}
				
				addStats(m_storageOptions, template, equippedTemplate);
				setLocalBackButton();
			}
		}
		
		// -----------------------------------------------------------------
		private void createSlotOptions(string type)
		{
			// Opens the panel for a locked slot. Its single button reads research when
			// BalanceSettings allows the purchase, and showMe otherwise; both lead to
			// onResearchSlot.
			disposeSlotOptions();
			m_slot = type;
			m_slotOptions = ComponentOptions.CreateComponentOptions(m_mech, null);
			m_slotOptions.Header = Localizer.lookup("ui", "unlockComponentSlotHeader", Localizer.sub("value", Localizer.lookup("components", type)));
			m_slotOptions.Offset.x = 115.0f;
			m_slotOptions.Offset.y = 80.0f;
			m_slotOptions.SlotType = type; 
			if(BalanceSettings.canPurchase(m_mech.Template.Id, type))
			{
				m_slotOptions.ButtonLabels[0] = Localizer.lookup("ui", "mechbayContext_research");
			}
			else
			{
				m_slotOptions.ButtonLabels[0] = Localizer.lookup("ui", "showMe");
			}
			m_slotOptions.OnButton1 = onResearchSlot;
			setLocalBackButton();
		}

		// -----------------------------------------------------------------
		private void createEquippedOptions(ComponentTemplate template, bool addButtons)
		{
			// Gold templates append the owned gold charges to the header, for example "Name
			// (2/5)". addButtons is false when the panel only serves as a comparison, and its
			// stats are listed without a comparison.
			disposeEquippedOptions();
			m_equippedTemplate = template;
			string header = template.Name;
			if(template is GoldComponentTemplate)
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				int goldCharges = player.inventoryCount("goldCharge");
				header += " (" + goldCharges + "/" + (template as GoldComponentTemplate).MaxCharges + ")";
			}
			
			m_equippedOptions = ComponentOptions.CreateComponentOptions(m_mech, template);
			m_equippedOptions.Inventory = true;
			m_equippedOptions.Header = header; 
			m_equippedOptions.Offset.x = -85.0f;
			m_equippedOptions.Offset.y = 255.0f;
			if(addButtons)
			{
				m_equippedOptions.ButtonLabels[0] = Localizer.lookup("ui", "mechLoadout_unequip");
				m_equippedOptions.OnButton1 = onUnequip;
			}
			addStats(m_equippedOptions, template, null);
			setLocalBackButton();
		}

		// -----------------------------------------------------------------
		private void setLocalBackButton()
		{
		}

		// -----------------------------------------------------------------
		private ComponentUtils.Stat getStat(List<ComponentUtils.Stat> stats, ComponentUtils.Stat compare)
		{
			// Returns the first stat with the same Index, or null if there is none. For index 35
			// and indices 26 to 29 the Locale must also match, so several stats that share those
			// indices stay apart.
			foreach(ComponentUtils.Stat stat in stats)
			{
				if(stat.Index == compare.Index)
				{
					if((compare.Index == 35) || (compare.Index >= 26 && compare.Index <= 29))
					{
						if(stat.Locale != compare.Locale)
						{
							continue;
						}
					}
					return stat;
				}
			}
			return null;
		}

		// -----------------------------------------------------------------
		private void addStat(ComponentOptions options, ComponentUtils.Stat stat, ComponentUtils.Stat compareStat)
		{
			// The header is always added. The value is plain text when there is no comparison or
			// the values are equal; otherwise it is a percentage from comparePercent. For example,
			// if comparePercent returns 0.8 for a lower value, value2 is 20.
			options.StatHeaders.Add(stat.Name);
			if(compareStat != null && stat.Value != compareStat.Value)
			{
				float f = stat.comparePercent(compareStat);
				Dictionary<string, string> parameters;
				Dictionary<string, string> temp = new Dictionary<string, string>();
				temp.Add("value1", stat.getValue());
				parameters = temp;
				// LowPercent stats use their own localization keys and may show 0. The other
				// branch raises the percentage to at least 1, so a result of 0.998 still shows 1.
				if(stat.Type == ComponentUtils.Stat.EType.LowPercent)
				{	
					if(stat.Value < compareStat.Value)
					{
						parameters["value2"] = Mathf.RoundToInt((1.0f - f) * 100.0f).ToString();
						options.StatValues.Add(Localizer.lookup("ui", "mechLoadout_statValuePercentGoodNeg", parameters));
					}
					else
					{
						parameters["value2"] = Mathf.RoundToInt((f - 1.0f) * 100.0f).ToString();
						options.StatValues.Add(Localizer.lookup("ui", "mechLoadout_statValuePercentBadPos", parameters));
					}
				}
				else
				{
					if(stat.Value < compareStat.Value)
					{
						parameters["value2"] = Mathf.Max(1, Mathf.RoundToInt((1.0f - f) * 100.0f)).ToString();
						options.StatValues.Add(Localizer.lookup("ui", "mechLoadout_statValuePercentNeg", parameters));
					}
					else
					{
						parameters["value2"] = Mathf.Max(1, Mathf.RoundToInt((f - 1.0f) * 100.0f)).ToString();
						options.StatValues.Add(Localizer.lookup("ui", "mechLoadout_statValuePercentPos", parameters));
					}
				}
			}
			else
			{
				options.StatValues.Add(stat.getValue());
			}
		}

		// -----------------------------------------------------------------
		private void addStats(ComponentOptions options, ComponentTemplate template, ComponentTemplate compare)
		{
			// Orders the template's stats to line up with the comparison's stats. A compared stat
			// at position i puts its match into slot i; the empty slots are then filled with the
			// unmatched stats in order. For example, [A,B,C] against [B,X,A] gives slots
			// [B,null,A] and leftovers [C], so the output is B, C, A. The count of empty slots
			// always equals the count of leftovers, so stats[0] exists whenever a slot is null.
			List<ComponentUtils.Stat> stats = ComponentUtils.getStats(template, m_mech);
			if(compare != null)
			{
				//find matching stats
				List<ComponentUtils.Stat> found = ComponentUtils.getStats(compare, m_mech);
				List<ComponentUtils.Stat> assigned = new List<ComponentUtils.Stat>(stats.Count);
				for(int i = 0; i < stats.Count; i++)
				{
					assigned.Add(null);
				}
				int assignIndex = 0;
				foreach(ComponentUtils.Stat findStat in found)
				{
					ComponentUtils.Stat match = getStat(stats, findStat);
					if(match != null)
					{
						assigned[assignIndex] = match;
						stats.Remove(match);
					}
					assignIndex++;
					if(assignIndex >= assigned.Count)
					{
						break;
					}
				}
				//add the stats in matched order, 
				foreach(ComponentUtils.Stat stat in assigned)
				{
					if(stat == null)
					{
						ComponentUtils.Stat compareStat = getStat(found, stats[0]);
						addStat(options, stats[0], compareStat);
						stats.RemoveAt(0);
					}
					else
					{
						ComponentUtils.Stat compareStat = getStat(found, stat);
						addStat(options, stat, compareStat);
					}
				}
			}
			else
			{
				foreach(ComponentUtils.Stat stat in stats)
				{
					addStat(options, stat, null);
				}
			}
		}

		// -----------------------------------------------------------------
		private void onStorage()
		{
			// Runs the storage's action on the selected template, then closes the equipped and
			// slot panels and clears the selection.
			m_storage.execute(m_storageTemplate, MechBayController.Instance);
			disposeEquippedOptions();
			disposeSlotOptions();
			deselectAll();
		}		

		// -----------------------------------------------------------------
		private void onResearchSlot()
		{
			// Tells the research screen which slot to open and whether the owned tab was active.
			LoadoutToResearchData data = new LoadoutToResearchData();
			data.ComponentSlot = m_slot;
			data.Inventory = m_storage.isInventory;
			MechBayController.Instance.closeToResearchScreen(m_mech.Id, data);
		}

		// -----------------------------------------------------------------
		private void onResearch()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			// IsCertificate is true only when the template is cert-locked and the slot level
			// already meets RequiredSlotLevel.
			bool isCert = m_storageTemplate.isCertLocked(m_mech.Id) && m_storageTemplate.RequiredSlotLevel <= player.MechData.getComponentSlotLevel(m_mech.Id, Player.getComponentTypeIndex(m_storageTemplate.Type));
			LoadoutToResearchData data = new LoadoutToResearchData();
			data.ComponentTemplate = m_storageTemplate;
			data.IsCertificate = isCert;
			data.Inventory = m_storage.isInventory;
			MechBayController.Instance.closeToResearchScreen(m_mech.Id, data);
		}

		// -----------------------------------------------------------------
		private void onSalvage()
		{
			// Three cases. At the cap, an OK notice is shown and nothing is sold. If the sale
			// would exceed the cap, a Yes/No query shows the capped amounts and carries the full
			// amount as data. Otherwise a plain Yes/No query is shown.
			int[] amountToSalvage = m_storageTemplate.Refund();
			PopupLayer notice = null;
			if(CostUtils.playerAtCap(amountToSalvage))
			{
				notice = new PopupLayer(Localizer.lookup("notices", "mechbay_sellAtCapBody"), PopupLayer.EType.Ok);
				notice.Header = Localizer.lookup("notices", "mechbay_sellAtCapHeader");
			}
			else if(CostUtils.willGoOverCap(amountToSalvage))
			{
				int[] cappedAmount = CostUtils.cappedAmount(amountToSalvage);
				notice = new PopupLayer(m_storageTemplate.getRefundQueryMessage("mechbay_sellNearCapBody1Resource", "mechbay_sellNearCapBody2Resources", cappedAmount), PopupLayer.EType.YesNo, onCollectQuery, amountToSalvage as System.Object);
				notice.Header = Localizer.lookup("notices", "mechbay_sellNearCapHeader"); 
			}
			else
			{
				notice = new PopupLayer(m_storageTemplate.getRefundQueryMessage("mechbay_sellQuery1Resource", "mechbay_sellQuery2Resources"), PopupLayer.EType.YesNo, onSalvageQuery, null);
				notice.Header = Localizer.lookup("notices", "mechbay_sellQueryHeader"); 
			}
			notice.Model = UnityUtils.resourceModelURL(amountToSalvage);
			if(MechBayController.Instance != null)
			{
				notice.AdditionalCameras = MechBayController.Instance.additionalCameras();
			}
			notice.AdditionalCameras.Add(NGUIUtils.UiCam);
			LayerManager.Current.addLayer(notice);
		}

		// -----------------------------------------------------------------
		private void onUnequip()
		{
			// Clears the loadout entry for this type, calls Mechs.unequip and refreshes the mech.
			// Raising OnMechLoadoutChanged then rebuilds this list through onMechLoadoutChanged.
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			player.MechData.setLoadout(m_mech.Id, Player.getComponentTypeIndex(m_equippedTemplate.Type), null);
			Mechs.unequip(m_mech.Id, m_equippedTemplate.Id);
			AudioManager.Instance.queue("hangarUnequipComponent");
			MechBayController.Instance.updateMech(m_mech);
			if(UIDispatcher.Instance.OnMechLoadoutChanged != null)
			{
				UIDispatcher.Instance.OnMechLoadoutChanged();
			}
			disposeEquippedOptions();
		}
		
		// -----------------------------------------------------------------
		private void onCollectQuery(PopupLayer.EResult result, System.Object data)
		{
			// The capped amount is recomputed from the full amount carried with the query.
			if(result == PopupLayer.EResult.Yes)
			{
				int[] amount = data as int[];
				sellItem(CostUtils.cappedAmount(amount));
			}
			disposeEquippedOptions();
			deselectAll();
		}

		// -----------------------------------------------------------------
		private void onSalvageQuery(PopupLayer.EResult result, System.Object data)
		{
			// The refund is recomputed from the template when the query is answered.
			if(result == PopupLayer.EResult.Yes)
			{
				sellItem(m_storageTemplate.Refund());
			}
			disposeEquippedOptions();
			deselectAll();
		}
		
		// -----------------------------------------------------------------
		private void sellItem(int[] amountToSalvage)
		{
			// Credits the refund, removes one copy, reports the salvage with the player's
			// resulting resources and tier points, then rebuilds the list.
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			player.refund(amountToSalvage);
			player.removeFromInventory(m_storageTemplate.Id, 1);
			rpc.Inventory.salvage(m_storageTemplate.Id, amountToSalvage, player.resources(), player.Tier.Points);
			AudioManager.Instance.queue("collectResources");
			updateComponents(false);
		}

		// -----------------------------------------------------------------
		private void disposeStorageOptions()
		{
			// Destroy takes effect at the end of the frame, but the field is nulled at once so
			// later checks see no panel.
			if(m_storageOptions != null)
			{
				UnityEngine.Object.Destroy(m_storageOptions.gameObject);
				m_storageOptions = null;
			}
		}
		
		// -----------------------------------------------------------------
		private void disposeEquippedOptions()
		{
			if(m_equippedOptions != null)
			{
				UnityEngine.Object.Destroy(m_equippedOptions.gameObject);
				m_equippedOptions = null;
			}
		}

		// -----------------------------------------------------------------
		private void disposeSlotOptions()
		{
			if(m_slotOptions != null)
			{
				UnityEngine.Object.Destroy(m_slotOptions.gameObject);
				m_slotOptions = null;
			}
			// m_slot is cleared even when no slot panel was open.
			m_slot = null;
		}

		// -----------------------------------------------------------------
		private void addComponents(string type)
		{
			// The offset is recorded before any rows are added, and it is recorded even for an
			// empty type, so panning to an empty type reaches the start of the next block. A
			// non-empty type adds a header, then for every three components one item row and one
			// blank row, then a More row in the Store when the slot level is above 1 and the type
			// is not expanded.
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			m_storage.getComponents(m_mech, type, showMore(m_mech.Id, type));
			m_typeOffsets[type] = m_rows.Count * m_wrap.itemSize;
			m_typeCounts[type] = m_storage.Count;
			int slotLevel = player.MechData.getComponentSlotLevel(m_mech.Id, Player.getComponentTypeIndex(type));
			if(m_storage.Count > 0)
			{
				m_rows.Add(new Header(type));
				if(m_currentType == null)
				{
					m_currentType = type;
				}
				// For example, 7 components give 3 item rows holding [0,1,2], [3,4,5] and
				// [6,null,null], so this type adds 7 rows.
				int rows = Mathf.CeilToInt((float)m_storage.Count / 3.0f);
				int currentComponent = 0;
				for(int i = 0; i < rows; i++)
				{
					List<ComponentTemplate> ts = new List<ComponentTemplate>(3);
					for(int j = 0; j < 3; j++)
					{
						ComponentTemplate t = currentComponent < m_storage.Count ? m_storage.getComponent(currentComponent) : null;
						ts.Add(t);
						currentComponent++;

						// Every component that is listed has its news entry executed, keyed like
						// the entries in storageClicked.
						if(t != null)
						{
							if(m_storage.isInventory)
							{
								player.NewsData.executeEntry(NewsCategory.NewInventoryItem, t.Id);
							}
							else
							{
								player.NewsData.executeEntry(NewsCategory.NewRigComponent, t.Id + m_mech.Id);
							}
						}
					}
					m_rows.Add(new Items(ts, this, m_storage is Inventory));
					m_rows.Add(new Blank());
				}
				if(slotLevel > 1 && !m_storage.isInventory && !showMore(m_mech.Id, type))
				{
					m_rows.Add(new More(this, type));
				}
				
				// Raised once for each non-empty type on every rebuild.
				if(UIDispatcher.Instance.OnComponentSelected != null)
				{
					UIDispatcher.Instance.OnComponentSelected(m_mech.Id);
				}
			}
		}
		
		// -----------------------------------------------------------------
		private bool showMore(string id, string type)
		{
			// The set lookup uses m_mech.Id; every caller passes m_mech.Id as id, so both keys
			// agree.
			if(m_showMore.ContainsKey(id) && m_showMore[m_mech.Id].Contains(type))
			{
				return true;
			}
			return false;
		}
		
		// -----------------------------------------------------------------
		private void onResearchFinished(BalanceSettings.LoadoutSlot slot, string mechId, int levelIndex)
		{
			// Completes the slot upgrade, then raises a loadout change so the list rebuilds.
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			player.Research.completeUpgrade(slot, mechId, levelIndex, true, true);
			if(UIDispatcher.Instance.OnMechLoadoutChanged != null)
			{
				UIDispatcher.Instance.OnMechLoadoutChanged();
			}
		}
		
		// -----------------------------------------------------------------
		private void onBribed()
		{
			if(UIDispatcher.Instance.OnMechLoadoutChanged != null)
			{
				UIDispatcher.Instance.OnMechLoadoutChanged();
			}
		}

		// -----------------------------------------------------------------
		private void onMechLoadoutChanged()
		{
			// Rebuilds without resetting the position.
			updateComponents(false);
		}
		
		// -----------------------------------------------------------------
		private void updateComponents(bool resetPosition)
		{
			// Starts over with new rows and maps, then adds the types in a fixed order. minIndex
			// is set so the wrap covers logical indices 0 to rows - 1; for example, 12 rows give
			// -11. After PopulateChildren the wrap is panned to the scroll view's saved y plus 1,
			// and finally to the current type at float.MaxValue speed.
			m_rows = new List<Row>();
			m_typeOffsets = new Dictionary<string, float>();
			m_typeCounts = new Dictionary<string, int>();
			Vector3 scollPos = m_scrollView.transform.localPosition;
			addComponents("Weapon");
			addComponents("Ability");
			addComponents("Frame");
			addComponents("Core");
			m_wrap.minIndex = - (m_rows.Count - 1);
			m_wrap.PopulateChildren(m_wrap.gameObject.transform);
			NGUIUtils.pan(m_wrap.transform, new Vector3(0, scollPos.y + 1, 0));
			Transform t = UnityUtils.getTransform(m_parent, "Components");
			Transform label = UnityUtils.getTransform(m_parent, "Label Empty");
			NGUIUtils.setLabel(t.gameObject, "Label Empty", Localizer.lookup("ui", "hangar_inventory_empty"));
			// The empty-inventory label shows only when no type produced any rows.
			label.gameObject.SetActive(m_rows.Count == 0);
			if(m_mech != null)
			{
				updateTabBadges(m_mech);
			}
			if(m_currentType == null)
			{
				m_currentType = "Weapon";
			}
			panStorageTo(m_currentType, float.MaxValue);
		}

		// -----------------------------------------------------------------
		private void onUpdateItem(Transform item, int index, int logicalIndex)
		{
			//clear any rows from the transform.
			while(item.childCount > 0)
			{
				// The row that built a child is not recorded, so every row gets deinit on it
				// before it is destroyed.
				GameObject child = item.GetChild(0).gameObject;
				foreach(Row row in m_rows)
				{
					row.deinit(child);
				}
				GameObject.DestroyImmediate(child);
			}
			
			// Items whose logical index lies past the last row stay empty.
			if(logicalIndex < m_rows.Count)
			{
				m_rows[logicalIndex].initItem(item, m_mech, m_storage.isInventory);		
			}
		}
	}
}
