/*
 * Central hub for UI-wide callbacks. One current instance, held in the static Instance, carries
 * public delegate fields that screens subscribe to with += and leave with -=. The static helpers
 * raise a callback only when both Instance and the delegate are set, so raising with no listeners
 * does nothing. Restart swaps in a fresh instance, which drops every subscription held by the old
 * one. A delegate with several subscribers calls them in the order they were added, and an
 * exception in one skips the rest.
 */
using UnityEngine;
using world;
using combat;
using units;

namespace UI
{
    public class UIDispatcher
    {
        /// <summary>
        /// Set by the static initializer, so Instance exists before any helper runs, unless code
        /// assigns the field directly.
        /// </summary>
        public static UIDispatcher Instance = new UIDispatcher();

        /// <summary>
        /// Subscribers registered before this call stay attached to the old object and receive
        /// nothing more; they must subscribe again on the new Instance.
        /// </summary>
        public static void Restart()
        {
            Instance = new UIDispatcher();
        }

        public delegate void onArgCallback(object data);
        public delegate void onCallback();
        public delegate void onRepairComplete(string id, world.MechData.ECompleteType repairType);
        public delegate void onText(string str, bool localised);
        public delegate void onTimedText(string str, float seconds);
        /// <summary>
        /// type selects which SocialNotifs counter receives the signed delta. A negative delta
        /// lowers the counter, which the receiver clamps at zero.
        /// </summary>
        public delegate void onUdateGlobalNotifications(SocialNotifs.EType type, int delta);

        //no args
        public onCallback OnUpdatePlayerUI;
        public onCallback OnHideHud;
        public onCallback OnShowHud;
        public onCallback OnShowAbilities;
        public onCallback OnUpdateNotif;
        public onCallback OnViewChanged;
        public onCallback OnWallsChanged;
        public onCallback OnWorldLoaded;
        public onCallback OnHaltPanning;
        public onCallback OnCommandRankScreenOpen;
        public onCallback OnLevelUpScreenClose;
        public onCallback OnRewardsScreenClosed;
        public onCallback OnHideTextBoxes;
        public onCallback OnMechGift;
        public onCallback OnSectorClicked;
        public onCallback OnMechLoadoutChanged;
        public onCallback OnRefreshComponents;
        public onCallback OnNameChanged;
        public onCallback OnObjectivesUpdated;
        public onCallback OnMetaSceneLoaded;
        /// <summary>
        /// Raised by updateTimerMessage; SpendInfluencePopupController refreshes its cost text when
        /// it fires.
        /// </summary>
        public onCallback OnUpdateTimerMessage;
        public onCallback OnIAPStoreOpened;
        public onCallback OnOrbOverlay;
        public onCallback OnRestartLayers;
        public onCallback OnFullScreenOpened;
        public onCallback OnMechProgressExit;

        //with args
        public onArgCallback OnMechPowerCellRechargeComplete;
        /// <summary>
        /// The argument names what stays open. A Tooltip passes itself, a tooltip also stays open
        /// when the argument is its tween's GameObject, and null closes them all.
        /// </summary>
        public onArgCallback OnHideTooltips;
        public onArgCallback OnBubbleClicked;
        public onArgCallback OnEmptySlotClicked;
        public onArgCallback OnRefreshTierPage;
        public onArgCallback OnMechUpgradeComplete;        
        public onArgCallback OnMechSlotUpdated;
        public onArgCallback OnMechStartRepair;
        public onArgCallback OnMechClickUpgrade;
        public onArgCallback OnMechSelected;
        /// <summary>
        /// Carries the mech id and a completion type, not a single object.
        /// </summary>
        public onRepairComplete OnMechRepairComplete;
        public onArgCallback OnKillTutorial;

        // Tag: Widescreen
        public onArgCallback OnWidescreenStartMechRepair;
        public onArgCallback OnWidescreenStartMechBribe;
        public onArgCallback OnWidescreenBuyHangarSlot;
        public onArgCallback OnWidescreenMechBribeComplete;

        public onArgCallback OnRepairFromClick;
        public onArgCallback OnPowerComplete;
        public onArgCallback OnPowerCancelled;
        public onArgCallback OnPowerSkipped;
        public onArgCallback OnPowerStarted;
        public onArgCallback OnRepairDroneRemoved;
        public onArgCallback OnComponentSelected;
        public onArgCallback OnEquippedComponentSelected;
        public onArgCallback OnComponentPopup;

        public onArgCallback OnMechSlotClicked;
        public onArgCallback OnMechGroupClicked;
        public onArgCallback OnAvailableMechClicked;
        
        public onArgCallback OnLoading;

        public onArgCallback OnDisplayAlliance;

        public onArgCallback OnPlayerCardOpened;

        public onArgCallback OnDisplayPromo;
        public onArgCallback OnPromosUpdated;

        public onArgCallback OnPlayerCardReply;

        public onCallback OnOpenMechbay;
        public onCallback OnPlayerCardClose;
        public onCallback OnChangedAlliance;

        public onCallback OnHideAlliance;

        public onCallback OnPowerUnlocked;
        

        public onText OnTip;
        public onTimedText OnTimedText;

        /// <summary>
        /// SocialNotifs subscribes when constructed and unsubscribes in dispose.
        /// </summary>
        public onUdateGlobalNotifications OnUdateGlobalNotifications;

        
        /// <summary>
        /// An instance method, unlike the static helpers. true raises OnShowHud and false raises
        /// OnHideHud, each only when it has a subscriber.
        /// </summary>
        public void showHud(bool show)
        {
            if (show)
            {
                if (OnShowHud != null)
                {
                    OnShowHud();
                }
            }
            else
            {
                if (OnHideHud != null)
                {
                    OnHideHud();
                }
            }
        }

        /// <summary>
        /// localised defaults to false and is passed, together with str, to every OnTip subscriber.
        /// </summary>
        public static void tip(string str, bool localised = false)
        {
            if (Instance != null && Instance.OnTip != null)
            {
                Instance.OnTip(str , localised);
            }
        }

        public static void viewChanged()
        {
            if(Instance != null && Instance.OnViewChanged != null)
            {
                Instance.OnViewChanged();
            }
        }

        public static void onHideTextBoxes()
        {
            if(Instance != null && Instance.OnHideTextBoxes != null)
            {
                Instance.OnHideTextBoxes();
            }
        }
        /// <summary>
        /// Example: an opening tooltip passes itself, so only the other tooltips close.
        /// </summary>
        public static void hideTooltips(object data)
        {
            if (Instance != null && Instance.OnHideTooltips != null)
            {
                Instance.OnHideTooltips(data);
            }
        }

        public static void updateTimerMessage()
        {
            if (Instance != null && Instance.OnUpdateTimerMessage != null)
            {
                Instance.OnUpdateTimerMessage();
            }
        }

        public static void IAPStoreOpened()
        {
            if (Instance != null && Instance.OnIAPStoreOpened != null)
            {
                Instance.OnIAPStoreOpened();
            }
        }
        public static void fullScreenOpened()
        {
            if (Instance != null && Instance.OnFullScreenOpened != null)
            {
                Instance.OnFullScreenOpened();
            }
        }

        /// <summary>
        /// Sets the alliance id to view before raising the event, and only when a listener exists.
        /// data must be a string or null, since any other type fails the cast.
        /// </summary>
        public static void displayAlliance(object data)
        {
            if (Instance != null && Instance.OnDisplayAlliance != null)
            {
                world.ui.AllianceScreenController.ViewAllianceId = (data!=null)? (string) data : null;
                Instance.OnDisplayAlliance(data);
            }
        }

        public static void hideAlliance()
        {
            if (Instance != null && Instance.OnHideAlliance != null)
            {
                Instance.OnHideAlliance();
            }
        }

        public static void changedAlliance()
        {
            if (Instance != null && Instance.OnChangedAlliance != null)
            {
                Instance.OnChangedAlliance();
            }
        }

        public static void playerCardOpened(bool open)
        {
            if (Instance != null && Instance.OnPlayerCardOpened != null)
            {
                // The bool is boxed to fit the single-object signature, so listeners must unbox it
                // as bool.
                Instance.OnPlayerCardOpened(open);
            }
        }

        public static void playerCardClose()
        {
            if (Instance != null && Instance.OnPlayerCardClose != null)
            {
                Instance.OnPlayerCardClose();
            }
        }

        public static void playerCardReply(PlayerInfo playerInfo)
        {
            if (Instance != null && Instance.OnPlayerCardReply != null)
            {
                Instance.OnPlayerCardReply(playerInfo);
            }
        }

        /// <summary>
        /// Checks only the delegate, so it depends on Instance being set.
        /// </summary>
        public static void mechSelected(world.ui.mechbay.MechGrid grid)
        {
            if (Instance.OnMechSelected != null)
            {
                Instance.OnMechSelected(grid);
            }
        }
    }
}
