/*
 * Builds a loadout slot's research popup from fields set before Start. It shows what blocks the
 * research or what it gives, and its research button charges battle points and any resource cost,
 * then starts the slot upgrade both locally and on the server. Start takes over the back handler,
 * and close puts the previous one back and destroys the screen. When resources run short, a
 * successful purchase runs onResearch again.
 */
using Engine;
using settings;
using UnityEngine;
using utils;

namespace world.ui
{
	/// <summary>
	/// The popup of a loadout slot's research button: it tells what the unlock (LevelIndex -1) or
	/// the upgrade to Slot.Levels[LevelIndex] needs and, when everything it needs is there, buys it.
	/// The fields are set right after the component is added; Start builds the popup from them.
	/// </summary>
	public class ComponentSlotUpgradeController : MonoBehaviour
	{
		public delegate void OnUnlockEvent(bool success);

		public GameObject Screen;
		public BalanceSettings.LoadoutSlot Slot;
		public BalanceSettings.SlotLevel SlotLevel;
		public int LevelIndex;
		public Mech Mech;
		public OnUnlockEvent OnUnlock;
		public bool Owned;
		public bool TypeUnlocked;
		public bool SlotAvailable;
		public bool MechAvailable;

		private ProcessManager.Callback m_onBackFurther;

		private bool CanResearch
		{
			// All four must hold: an owned slot hides the research button even when the other
			// three are true.
			get { return !Owned && TypeUnlocked && SlotAvailable && MechAvailable; }
		}

		private int[] Cost
		{
			// Null for the unlock (SlotLevel null), so onResearch spends no resources and charges
			// only the XP.
			get { return SlotLevel != null ? SlotLevel.Cost : null; }
		}

		private int RequiredXP
		{
			// Without a SlotLevel, the unlock's requirements come from the slot itself.
			get { return SlotLevel != null ? SlotLevel.RequiredXP : Slot.RequiredXP; }
		}

		private int RequiredMechLevel
		{
			get { return SlotLevel != null ? SlotLevel.RequiredMechLevel : Slot.RequiredMechLevel; }
		}

		private void Start()
		{
			// The header level is LevelIndex + 2: the unlock (-1) shows level 1, and the upgrade
			// to Levels[0] shows level 2.
			NGUIUtils.setLabel(Screen, "Label Header", ComponentTemplate.componentHeader(Slot.Name, LevelIndex + 2));
			NGUIUtils.setLabel(Screen, "Label Body", body());

			Transform research = UnityUtils.getTransform(Screen, "Button Research");
			research.gameObject.SetActive(CanResearch);
			if (CanResearch)
			{
				NGUIUtils.setLabel(research.gameObject, "Label", Localizer.lookup("ui", "mechbayContext_research"));
				UnityUtils.updateCostButton(research.gameObject, Cost, RequiredXP, null);
				NGUIUtils.setClick(research.gameObject, onResearch, true);
			}
			NGUIUtils.setClick(Screen, "Button Close", close, true);
			// The handler returned here is kept so that close can reinstall it.
			m_onBackFurther = ProcessManager.setOnBack(onBack);
		}

		/// <summary>
		/// What stands in the way, first the mech's level, then the slot's unlock, then the level
		/// below; otherwise what the research gives.
		/// </summary>
		private string body()
		{
			if (Owned)
			{
				return Localizer.lookup("ui", "tierscreen_slotOwned");
			}
			if (!MechAvailable)
			{
				return Localizer.lookup("ui", "tierscreen_slotNeedsMechLevel", Localizer.sub("value", RequiredMechLevel.ToString()));
			}
			if (!TypeUnlocked)
			{
				return Localizer.lookup("ui", "tierscreen_slotNeedsUnlock", Localizer.sub("value", Localizer.lookup("components", Slot.Name)));
			}
			if (!SlotAvailable)
			{
				// LevelIndex + 1 names the level below the one being researched, e.g. level 2 when
				// researching level 3.
				return Localizer.lookup("ui", "tierscreen_slotNeedsLevel", Localizer.sub("value", ComponentTemplate.componentHeader(Slot.Name, LevelIndex + 1)));
			}
			return Localizer.lookup("ui", "tierscreen_slotResearch", Localizer.sub("value", ComponentTemplate.componentHeader(Slot.Name, LevelIndex + 2)));
		}

		/// <summary>
		/// Pays with resources (upgrades) and battle points (their XP), then starts the slot's research.
		/// </summary>
		private void onResearch()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			// Battle points are checked before spending, so a shortfall leaves the resources
			// untouched.
			if (RequiredXP > player.Tier.Points)
			{
				LayerManager.Current.addLayer(new PopupLayer(Localizer.lookup("notices", "tierscreen_noBattlePoints"), PopupLayer.EType.Ok));
				return;
			}

			int[] cost = Cost;
			if (cost != null)
			{
				Player.EBuyResult result = player.spend(cost, Player.EUpdateResourcesContext.BuyComponentSlotUpgrade, Slot.Name);
				if (result == Player.EBuyResult.NoCash)
				{
					// On success the purchase popup calls onPurchasedResources, which retries from
					// the top and checks XP again.
					PurchaseResourcesController.Create(cost, Localizer.lookup("notices", "buildmenu_noCash"), onPurchasedResources, null, "research", Screen);
					return;
				}
				if (result != Player.EBuyResult.Success)
				{
					// Any other failed spend returns before XP is taken.
					return;
				}
			}
			player.Tier.Points -= RequiredXP;

			if (UI.UIDispatcher.Instance.OnUpdatePlayerUI != null)
			{
				UI.UIDispatcher.Instance.OnUpdatePlayerUI();
			}

			player.Research.startUpgrade(Slot, Mech.Id, LevelIndex);
			// The server gets the same LevelIndex + 2 level that the header shows.
			rpc.Mechs.upgradeSlot(Mech.Id, Player.getComponentTypeIndex(Slot.Name), LevelIndex + 2, player.resources(), player.Tier.Points, TimeUtils.getServerTime());
			player.Research.informAboutComponentSlotUpgrade(Slot, LevelIndex);
			Engine.audio.AudioManager.Instance.queue("researchPurchase", 0);

			// Kept in a local because close clears OnUnlock.
			OnUnlockEvent onUnlock = OnUnlock;
			close();
			if (onUnlock != null)
			{
				onUnlock(true);
			}
		}

		private void onPurchasedResources(PurchaseResourcesController.EResult result, object data)
		{
			// Unity's null check on the destroyed screen skips the retry once the popup has
			// closed.
			if (result == PurchaseResourcesController.EResult.Success && Screen != null)
			{
				onResearch();
			}
		}

		private void onBack(object data)
		{
			close();
		}

		private void close()
		{
			// Cleared after restoring, so a second close does not reinstall the handler.
			if (m_onBackFurther != null)
			{
				ProcessManager.setOnBack(m_onBackFurther);
				m_onBackFurther = null;
			}
			OnUnlock = null;
			Destroy(Screen);
		}
	}
}
