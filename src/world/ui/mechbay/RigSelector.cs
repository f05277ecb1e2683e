/*
 * Builds a row of selectable mech buttons inside the "Scroll View Rigs" table, one for each mech
 * the home player has available. The constructor gets and sorts the mechs through the overridable
 * getRigs and maxSlots. It then resizes the table's children to the slot count, cloning the first
 * child or destroying from the end, and binds a nested Rig to each child; surplus slots get an
 * empty, disabled Rig. Bound Rig objects subscribe to UIDispatcher events for badge and level
 * updates, so dispose must be called to unsubscribe them. setCurrentRig marks the row whose mech
 * Id matches as selected.
 */
using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;
using utils;

namespace world.ui.mechbay
{
    public class RigSelector
    {
        /// <summary>
        /// Holds only the rows bound to a real mech; empty padding rows subscribe to nothing, so
        /// they are not kept and need no cleanup.
        /// </summary>
        private List<Rig> m_rigs;

        public RigSelector(GameObject parent)
        {
            Transform gridParent = parent.getTransform("Scroll View Rigs");
            Transform grid = gridParent.gameObject.getTransform("UITable");

            List<Mech> rigs = getRigs();
            Mech.sort(rigs, false, false);

            // maxSlots can exceed rigs.Count in a subclass, and numRigs caps the bound rows: 5
            // slots with 3 mechs gives 3 bound rows and 2 empty ones.
            int maxRigs = maxSlots(rigs);
            int numRigs = Mathf.Min(maxRigs, rigs.Count);
            m_rigs = new List<Rig>(numRigs);

            // Grows the table by cloning child 0 until there are maxRigs rows. The loop ends only
            // because each copy adds a child under grid, and it needs at least one existing child
            // to clone.
            while (grid.childCount < maxRigs)
            {
                UnityUtils.copy(grid.GetChild(0).gameObject);
            }

            // Trims excess rows from the end so the surviving children keep their order.
            // DestroyImmediate makes childCount drop at once, which the loop condition depends on;
            // a deferred Destroy would leave the count unchanged within this loop.
            while (grid.childCount > maxRigs)
            {
                UnityEngine.Object.DestroyImmediate(grid.GetChild(grid.childCount - 1).gameObject);
            }

            int i;
            for (i = 0; i < numRigs; ++i)
            {
                m_rigs.Add(new Rig(rigs[i], grid.GetChild(i).gameObject));
            }

            // Continues from numRigs. A Rig with a null mech clears the icon and level label,
            // disables the button and hides the progress bar.
            for ( ; i < maxRigs; ++i)
            {
                new Rig(null, grid.GetChild(i).gameObject);
            }

            UITable component = grid.GetComponent<UITable>();
            // repositionNow makes NGUI's UITable lay out its children on a later update instead of
            // immediately, so the scroll resets are queued through ProcessManager to run
            // afterwards, at three separate times.
            component.repositionNow = true;
            ProcessManager.instance.addCallback(0.4f, new ProcessManager.Callback(ResetScrollViewPosition), parent);
            ProcessManager.instance.addCallback(0.25f, new ProcessManager.Callback(ResetScrollViewPosition), parent);
            ProcessManager.instance.addCallback(0.1f, new ProcessManager.Callback(ResetScrollViewPosition), parent);
        }

        /// <summary>
        /// Receives the selector's parent object from ProcessManager. Clearing momentum and
        /// disabling the spring first stops an ongoing drag or spring animation from moving the
        /// view again after ResetPosition snaps it back.
        /// </summary>
        void ResetScrollViewPosition(object parent)
        {
            Transform gridParent = ((GameObject)parent).getTransform("Scroll View Rigs");
            UIScrollView component = gridParent.GetComponent<UIScrollView>();
            component.currentMomentum = Vector3.zero;
            component.DisableSpring();
            component.ResetPosition();
        }

        /// <summary>
        /// Unsubscribes every bound Rig. A second call finds m_rigs null and does nothing.
        /// </summary>
        public void dispose()
        {
            if (m_rigs != null)
            {
                foreach (Rig rig in m_rigs) 
                {
                    rig.destroy();
                }
            }

            m_rigs = null;
        }

        #region Data
        /// <summary>
        /// Matches by Id rather than by reference, so a freshly fetched Mech instance still finds
        /// its row. If no row matches, nothing is selected. This must run before dispose, which
        /// sets m_rigs to null.
        /// </summary>
        public void setCurrentRig(Mech mech)
        {
            foreach (Rig rig in m_rigs)
            {
                if (rig.Mech.Id == mech.Id)
                {
                    rig.selected();
                }
            }
        }

        /// <summary>
        /// Overridable source of the mechs to list; the base returns the home player's available
        /// mechs.
        /// </summary>
        protected virtual List<Mech> getRigs()
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            return player.MechData.getAvailableMechs(true, true);
        }

        protected virtual int maxSlots(List<Mech> mechs)
        {
            return mechs.Count;
        }
        #endregion

        /// <summary>
        /// Binds one table child to a mech or, when given a null mech, renders it as an empty,
        /// disabled slot.
        /// </summary>
        private class Rig
        {
            public Mech Mech;
            private GameObject m_parent;

            public Rig(Mech mech, GameObject parent)
            {
                Mech = mech;
                m_parent = parent;

                UIButton button = parent.GetComponent<UIButton>();
                Transform iconParent = parent.getTransform("Sprite Icon");
                UITexture icon = iconParent.GetComponent<UITexture>();
                
                if (mech != null)
                {
                    icon.mainTexture = mech.getPortrait();
                    button.isEnabled = true;
                    parent.setClick(onClick, true);
                    
                    parent.setLabel("Label Level", settings.UpgradeMatrix.getLevel(mech.Template.Id).ToString());
                    initBadge();
                }
                else
                {
                    icon.mainTexture = null;
                    button.isEnabled = false;
                    parent.setLabel("Label Level", string.Empty);
                }

                iconParent = parent.getTransform("Progress Bar");
                // The health bar is shown only when a mech is bound, a combat state instance
                // exists and the POWER_CELLS setting is off. Its value comes from the player's
                // stored health percent for this mech.
                if (mech == null || combat.CombatState.instance == null || settings.ClientSettings.POWER_CELLS)
                {
                    iconParent.gameObject.SetActive(false);
                }
                else 
                {
                    iconParent.gameObject.SetActive(true);
                    Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                    UISlider slider = iconParent.GetComponent<UISlider>();
                    slider.value = player.MechData.getHealthPercent(mech.Id);

                }
                // Only bound rows subscribe, and destroy removes the same two handlers, so every
                // subscription made here needs a matching destroy call.
                if(mech!=null)
                {
                    UI.UIDispatcher.Instance.OnComponentSelected += updateRigBadge;
                    UI.UIDispatcher.Instance.OnMechUpgradeComplete += onMechUpgradeComplete;
                }
            }

            /// <summary>
            /// Recounts the badge on every component-selected event, whatever the event data.
            /// </summary>
            private void updateRigBadge(object data)
            {
                if (Mech != null)
                {
                    initBadge();
                }
            }

            /// <summary>
            /// The badge count is the sum of this mech's news counts in two categories: 2 new
            /// components plus 1 new inventory item shows 3. A total of zero passes null, which
            /// clears the badge.
            /// </summary>
            private void initBadge()
            {
                Player p = Player.getPlayer(UserSerialization.ELocation.Home);
                int count = p.NewsData.getCount(NewsCategory.NewRigComponent, Mech);
                count = count+p.NewsData.getCount(NewsCategory.NewInventoryItem, Mech);

                if (count > 0)
                {
                    m_parent.SetBadge("Badge", count);
                }
                else
                {
                    m_parent.SetBadge("Badge", null);
                }
            }

            public void selected()
            {
                UIToggle toggle = m_parent.GetComponent<UIToggle>();
                toggle.value = true;
            }

            /// <summary>
            /// Registered only for bound rows, so Mech is non-null here. Clicking the row whose
            /// mech the grid is already centred on does nothing; otherwise all grid mechs are
            /// hidden and the grid centres on this one.
            /// </summary>
            void onClick()
            {
                MechGrid grid = MechBayController.Instance.MechGrid;
                string currentId = grid.currentMechGridSlot().Mech.Id;
                if (currentId != Mech.Id)
                {
                    grid.hideAllMechs();
                    grid.centerOn(Mech, true);
                }
            }

            #region callbacks
            /// <summary>
            /// Ignores events for other mechs and data that is not a Mech. On a match, Mech is
            /// re-read from player data so that Template reflects the upgrade before the level
            /// label is refreshed.
            /// </summary>
            private void onMechUpgradeComplete(object data)
            { 
                if(Mech==null)
                {
                    Logger.Crash("Rig onMechUpgradeComplete Mech == null");
                    return;
                }
                Mech m = data as Mech;
                if(m!=null && m.Id == Mech.Id)
                {
                    Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                    Mech = player.MechData.getMech(m.Id);
                    updateMechStats();
                }

            }

            private void updateMechStats()
            {
                m_parent.setLabel("Label Level", settings.UpgradeMatrix.getLevel(Mech.Template.Id).ToString());
            }
            #endregion

            public void destroy()
            {
                UI.UIDispatcher.Instance.OnComponentSelected -= updateRigBadge;
                UI.UIDispatcher.Instance.OnMechUpgradeComplete -= onMechUpgradeComplete;
            }
        }
    }
}
