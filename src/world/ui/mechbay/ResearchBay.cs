/*
 * Runs the research screen for one mech. The constructor hides the other mechs, plays the research
 * animation and maps scroll positions to command ranks. It feeds a recycling wrap content that
 * creates a TierPage per slot and pans to a start level taken from the static DataToStart request
 * or from the mech's upgrade level. Active bay cards are hidden, and a blurred background appears
 * after the camera tween ends or after a short delay. Pages refresh through OnRefreshTierPage, and
 * dispose restores cards, animation and mechs and releases pages, blur and tween hooks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using settings;
using utils;
using rpc;
using UI;

namespace world.ui.mechbay
{
	public class ResearchBay : WorldBay
	{
		/// <summary>
		/// A one-shot request read by the next constructor to pick the starting page and focus
		/// item; the constructor sets it back to null after use.
		/// </summary>
		public static LoadoutToResearchData DataToStart = null;

		private Dictionary<int,TierPage> m_pages = new Dictionary<int, TierPage>();

		/// <summary>
		/// Maps a page's logical index to the command rank it shows; setupIndexMapping builds it.
		/// </summary>
		private Dictionary<int,int> m_indexMapping = null;

		public ResearchBay(MechBayController controller, Mech mech) : base(controller)
		{
			m_mech = mech;

			m_mechBay.MechGrid.showNonCurrentMechs(false);

			int mechGameObjectId = m_mechBay.MechGrid.currentMechGridSlot().DisplayObject.GetInstanceID();
			units.states.StateDispatcher.instance.OnSetAnimation(mechGameObjectId, units.MechAnimController.EMode.Research, true, false);

			UIDispatcher.Instance.OnRefreshTierPage += onRefreshTierPage;

			NGUIUtils.setLabel(m_screen, "Label Title", m_mech.Template.Name);
			NGUIUtils.setLabel(m_screen, "Label Body", Localizer.lookup("ui", "mechBay_body"));

			m_scrollView = UnityUtils.getTransform(m_screen, "Scroll View").gameObject;
			m_panel = m_scrollView.GetComponent<UIPanel>();

			// The static scroll position is read from the scroll view only while it still holds
			// float.MaxValue, that is, the first time.
			if (m_scrollPosition == float.MaxValue)
			{
				m_scrollPosition = m_scrollView.transform.localPosition.x;
			}

			setupIndexMapping();

			Transform grid = UnityUtils.getTransform(m_scrollView, "Grid");
			m_wrapContent = grid.gameObject.GetComponent<sw_UIWrapContent>();
			m_wrapContent.enabled = true;
			m_wrapContent.OnUpdateItem = onUpdateItem;
			// maxIndex limits scrolling to the mapped ranks, one item per mapping entry.
			m_wrapContent.maxIndex = m_indexMapping.Count - 1;
			m_wrapContent.cullContent = false;

			// The static focus fields are cleared before each request so that no focus from an
			// earlier screen remains.
			MechUpgradeGrid.FocusCertificate = null;
			MechUpgradeGrid.FocusComponentSlot = null;
			MechUpgradeGrid.FocusComponentSlotType = null;

			int level = 0;
			if (DataToStart != null)
			{
				if (DataToStart.ComponentTemplate != null)
				{
					ComponentTemplate componentTemplate = DataToStart.ComponentTemplate;
					BalanceSettings.Certificate certificate = BalanceSettings.getCertificate(m_mech.Template, componentTemplate);
					// A certificate request starts at the certificate's mech level; any other
					// component request starts at the level its slot requires.
					if (certificate != null && DataToStart.IsCertificate)
					{
						level = certificate.getMechLevel(componentTemplate);
						MechUpgradeGrid.FocusCertificate = certificate;
					}
					else
					{
						level = getStartingLevelForComponent(DataToStart.ComponentTemplate);
						MechUpgradeGrid.FocusComponentSlot = DataToStart.ComponentTemplate;
					}
				}
				else if (DataToStart.ComponentSlot != null)
				{
					level = getStartingLevelForComponenType(DataToStart.ComponentSlot);
					MechUpgradeGrid.FocusComponentSlotType = DataToStart.ComponentSlot;
				}
				else if (DataToStart.NextUpgrade)
				{
					// For a next-upgrade request, input is locked and showUpgradeScreen opens the
					// upgrade screen after 0.75 s with the next id, then unlocks input.
					NGUIUtils.enableInput(false);
					string id = UpgradeMatrix.getNext(m_mech.Template.Id);
					level = UpgradeMatrix.getLevel(id);
					Engine.ProcessManager.instance.addCallback(0.75f, showUpgradeScreen, id);
				}

				DataToStart = null;
			}
			else
			{
				level = UpgradeMatrix.getLevel(m_mech.Template.Id);
			}

			setupScrollView();

			if (level > 2)
			{
				// Pans so the start level's page sits a quarter item in from the edge: with
				// itemSize 400 and level 4, x = -1200 + 100 = -1100. Levels 2 and below stay at
				// the start.
				float x = -m_wrapContent.itemSize * (level - 1) + m_wrapContent.itemSize * 0.25f;
				NGUIUtils.pan(m_wrapContent.transform, new Vector3(x, 0, 0));
			}

			Transform screenGrid = UnityUtils.getTransform(m_mechBay.Screen, "Grid");
			m_disabledObjects = new List<GameObject>();
			// Active cards are hidden and recorded so that dispose turns the same ones back on.
			if (screenGrid != null)
			{
				List<Transform> cards = new List<Transform>();
				UnityUtils.getTransforms(screenGrid.gameObject, "Card", cards);

				foreach (Transform card in cards)
				{
					if (card.gameObject.activeSelf)
					{
						card.gameObject.SetActive(false);
						m_disabledObjects.Add(card.gameObject);
					}
				}
			}

			setDelayCallback();
		}

		private void showUpgradeScreen(object data)
		{
			NGUIUtils.enableInput(true);
			UIDispatcher.Instance.OnMechClickUpgrade(data);
		}

		/// <summary>
		/// Shared by all instances; float.MaxValue marks it as not yet read.
		/// </summary>
		private static float m_scrollPosition = float.MaxValue;

		private void setDelayCallback()
		{
			Transform camera = UnityUtils.getTransform(m_mechBay.gameObject, "MechCamera");
			// When the MechCamera has tweens, the blurred background waits for them to finish.
			// When no finish delegate was attached, a 0.25 s timer creates it instead.
			if (camera != null)
			{
				m_tweenTransforms = camera.GetComponents<TweenTransform>();
				if (m_tweenTransforms != null)
				{
					m_tweenDelegate = new EventDelegate(onTweenFinished);
					foreach (TweenTransform tween in m_tweenTransforms)
					{
						tween.AddOnFinished(m_tweenDelegate);
					}
				}
			}

			if (m_tweenDelegate == null)
			{
				Engine.ProcessManager.instance.addCallback(0.25f, onBackgroundDelay);
			}
		}

		public static GameObject getTarget()
		{
			if (SupportScreenController.Instance != null)
			{
				return SupportScreenController.Instance.gameObject;
			}

			if (MechBayController.Instance != null)
			{
				return MechBayController.Instance.gameObject;
			}

			return null;
		}

		protected override bool ActivateButtons
		{
			get
			{
				return true;
			}
		}

		private int getStartingLevelForComponent(settings.ComponentTemplate template)
		{
			foreach (BalanceSettings.LoadoutSlot loadoutSlot in BalanceSettings.LoadoutSlots)
			{
				if (loadoutSlot.Name.Equals(template.Type) == false)
				{
					continue;
				}

				// Slot level 1 uses the loadout slot's own RequiredMechLevel; level n from 2 up
				// uses entry n-1 of Levels, so level 3 reads the second entry. No matching slot,
				// or a level past the list, gives 0.
				if (template.RequiredSlotLevel == 1)
				{
					return loadoutSlot.RequiredMechLevel;
				}
				
				int j = 2;
				foreach (BalanceSettings.SlotLevel slotLevel in loadoutSlot.Levels)
				{
					if (j == template.RequiredSlotLevel)
					{
						return slotLevel.RequiredMechLevel;
					}

					j++;
				}
			}

			return 0;
		}

		private int getStartingLevelForComponenType(string type)
		{
			foreach (BalanceSettings.LoadoutSlot loadoutSlot in BalanceSettings.LoadoutSlots)
			{
				// Returns the mech level of the first loadout slot with this name, or 0 when no
				// slot matches.
				if (loadoutSlot.Name.Equals(type))
				{
					return loadoutSlot.RequiredMechLevel;
				}
			}

			return 0;
		}

		public override void dispose(Bay bay)
		{
			foreach (GameObject gameObject in m_disabledObjects)
			{
				gameObject.SetActive(true);
			}

			UIDispatcher.Instance.OnRefreshTierPage -= onRefreshTierPage;

			// When the whole mech bay is being disposed, the animation reset and the return of the
			// other mechs are skipped.
			if (!m_mechBay.Disposing)
			{
				if (units.states.StateDispatcher.instance.OnSetAnimation != null)
				{
					int mechGameObjectId = m_mechBay.MechGrid.currentMechGridSlot().DisplayObject.GetInstanceID();
					units.states.StateDispatcher.instance.OnSetAnimation(mechGameObjectId, units.MechAnimController.EMode.Research, false, false);
				}
				else
				{
					Logger.Crash("dispose: OnSetAnimation is null");
				}

				m_mechBay.MechGrid.showNonCurrentMechs(true);
			}

			if (m_pages != null)
			{
				foreach (KeyValuePair<int, TierPage> kvp in m_pages)
				{
					kvp.Value.dispose();
				}

				m_pages.Clear();
				m_pages = null;
			}
			else
			{
				Logger.Crash("dispose: m_pages is null");
			}

			if (m_blurredBackground != null)
			{
				BlurredBackBufferDeferred.Dispose(m_blurredBackground);
				m_blurredBackground = null;
			}

			// Removes the tween hook in case the bay closes before the tween has finished.
			removeFinishedDelegate();

			base.dispose(bay);
		}

		protected override string ScreenName
		{
			get
			{
				return "Research";
			}
		}

		public override bool ShowMechStatus
		{
			get
			{
				return false;
			}
		}

		public override void update(float time)
		{
			base.update(time);

			foreach (KeyValuePair<int,TierPage> kvp in m_pages)
			{
				kvp.Value.update(time);
			}
		}

		private void onTweenFinished()
		{
			// The first tween to finish creates the blur and removes the delegate from all tweens,
			// so the blur is made once.
			onBackgroundDelay(null);
			removeFinishedDelegate();
		}

		private void removeFinishedDelegate()
		{
			if (m_tweenTransforms != null)
			{
				foreach (TweenTransform tween in m_tweenTransforms)
				{
					tween.RemoveOnFinished(m_tweenDelegate);
				}

				m_tweenTransforms = null;
				m_tweenDelegate = null;
			}
		}

		private void onBackgroundDelay(object data)
		{
			if (m_mechBay != null)
			{
				// The blur renders the mech bay's extra cameras and fades in over 0.25 s.
				m_blurredBackground = BlurredBackBufferDeferred.Create();
				BlurredBackBufferDeferred backBuffer = m_blurredBackground.GetComponent<BlurredBackBufferDeferred>();
				backBuffer.AddCamera(m_mechBay.additionalCameras());
				backBuffer.FadeTime = 0.25f;
				backBuffer.Depth = 0;
				backBuffer.Position = 0;

				//hide cards in the grid
				GameObject grid = GameObject.Find("Grid");
				if (grid != null)
				{
					List<Transform> cards = new List<Transform>();
					UnityUtils.getTransforms(grid, "Card", cards);

					foreach (Transform card in cards)
					{
						card.gameObject.SetActive(false);
					}
				}
			}
		}

		private void setupScrollView()
		{
			// Stops any spring or momentum, disposes and clears every page, then repopulates the
			// wrap content so that onUpdateItem builds fresh pages before the view is reset.
			UIScrollView scrollView = m_scrollView.GetComponent<UIScrollView>();
			scrollView.DisableSpring();
			scrollView.currentMomentum = Vector3.zero;
			scrollView.RestrictWithinBounds(true);

			m_panel.Update();

			Vector2 clipOffset = m_panel.clipOffset;
			clipOffset.x = -m_scrollPosition;

			foreach (KeyValuePair<int, TierPage> kvp in m_pages)
			{
				kvp.Value.dispose();
			}

			m_pages.Clear();
			m_wrapContent.PopulateChildren(m_wrapContent.transform);
			
			scrollView.ResetPosition();
		}

		private void onUpdateItem(Transform item, int index, int logicalIndex)
		{
			// A page is created once per slot index and takes its rank from the mapping for the
			// logical index.
			if (m_pages.ContainsKey(index) == false)
			{
				TierPage page = new TierPage(m_indexMapping[logicalIndex], item);
				page.setType(TierScreenController.EType.MechUpgrade, m_mech);
				m_pages[index] = page;
			}

			// A recycled item is detached from any page that still holds it, so each Transform
			// belongs only to the page updated next.
			foreach (var kvp in m_pages)
			{
				if (kvp.Value.has(item))
				{
					kvp.Value.set(null);
				}
			}

			m_pages[index].update(item, m_indexMapping[logicalIndex]);
		}

		private void setupIndexMapping()
		{
			// For each command rank from 1 to 49, the chain is scanned from the root's next
			// template, and the first template needing that rank takes the next logical index.
			// Ranks with no template are skipped, so chain ranks {1, 2, 2, 4} give {0:1, 1:2,
			// 2:4}.
			m_indexMapping = new Dictionary<int, int>();

			int upgrades = 1;
			int index = 0;

			string id = UpgradeMatrix.getRoot(m_mech.Template.Id);
			string nextId = UpgradeMatrix.getNext(id);

			while (upgrades < 50)
			{
				id = nextId;
				MechTemplate mt = null;

				do
				{
					mt = MechTemplate.Templates[id];
					if (mt.RequiredCommandRank == upgrades)
					{
						m_indexMapping[index] = upgrades;
						index++;
						break;
					}
					else
					{
						// The scan for a rank stops once getNext returns the id it was given.
						id = UpgradeMatrix.getNext(id);
					}
				}
				while (mt.Id != id);

				upgrades++;
			}
		}

		private void onRefreshTierPage(object data)
		{
			// Data of none of the listed types leaves pageIndex at 0. An item held by no page
			// gives -1, which fails the key check below.
			int pageIndex = 0;
			TierPage page = null;

			//if data is a PowerTemplate then we have to find the index for that item
			if (data is settings.PowerTemplate)
			{
				PowerTemplate powerTemplate = data as PowerTemplate;
				pageIndex = getPage(null, powerTemplate, null, null, null);
			}
			else if (data is settings.BalanceSettings.LoadoutSlot)
			{
				BalanceSettings.LoadoutSlot loadoutSlot = data as BalanceSettings.LoadoutSlot;
				pageIndex = getPage(null, null, null, null, loadoutSlot);
			}
			else if (data is settings.BalanceSettings.SlotLevel)
			{
				BalanceSettings.SlotLevel slotLevel = data as BalanceSettings.SlotLevel;
				pageIndex = getPage(null, null, slotLevel, null, null);
			}
			else if (data is settings.BalanceSettings.MechSlot)
			{
				BalanceSettings.MechSlot mechSlot = data as BalanceSettings.MechSlot;
				pageIndex = getPage(null, null, null, mechSlot, null);
			}
			else if(data is TierPage)
			{
				page = data as TierPage;
				pageIndex = indexOf(page);
			}

			//Refresh page that the item is owned by and its neighbors
			if (m_pages.ContainsKey(pageIndex) == false)
			{
				return;
			}
			page = m_pages[pageIndex];
			page.updateUI();

			for (int i = 1; i <= 2; i++)
			{
				// The owning page and the next two keys are refreshed, wrapping by page count:
				// page 4 of 5 also refreshes pages 0 and 1.
				int index = (pageIndex + i) % m_pages.Count;
				if (m_pages.ContainsKey(index))
				{
					m_pages[index].updateUI();
				}
			}
		}

		private int indexOf(TierPage page)
		{
			foreach (KeyValuePair<int, TierPage> kvp in m_pages)
			{
				if (page == kvp.Value)
				{
					return kvp.Key;
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns the slot key of the first page holding any given item, or -1
		/// when all arguments are null or nothing matches.
		/// </summary>
		private int getPage(ComponentTemplate componentTemplate, PowerTemplate powerTemplate, BalanceSettings.SlotLevel slotLevel, BalanceSettings.MechSlot mechSlot, BalanceSettings.LoadoutSlot loadoutSlot)
		{
			int index = 0;
			if (componentTemplate != null || powerTemplate != null || slotLevel != null || mechSlot != null || loadoutSlot != null)
			{
				foreach (KeyValuePair<int, TierPage> page in m_pages)
				{
					if (page.Value.has(componentTemplate, powerTemplate, slotLevel, mechSlot, loadoutSlot))
					{
						return page.Key;
					}
					index++;
				}
			}
			return -1;
		}

		private EventDelegate m_tweenDelegate = null;
		private TweenTransform[] m_tweenTransforms = null;
		private sw_UIWrapContent m_wrapContent;
		private Mech m_mech;

		private GameObject m_blurredBackground = null;
		private GameObject m_scrollView = null;
		private UIPanel m_panel = null;

		private List<GameObject> m_disabledObjects;
	}
}
