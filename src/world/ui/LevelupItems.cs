/*
 * Collects what a level unlocks. The list holds an optional loadout entry first, then each object
 * template that passes validItem and is its own upgrade root, then the passing component templates
 * sorted by compareComponent. getItems must run before ItemControllers is read, since the list is
 * null until then. Subclasses change the selection test by overriding validItem.
 */
using System;
using System.Collections.Generic;
using combat;
using Engine;
using net;
using settings;
using UnityEngine;

namespace world.ui
{
    public class LevelupItems
    {
        public int NewLevel;
        /// <summary>
        /// When set, the balance loadout for NewLevel is listed first, with Loadout true.
        /// </summary>
        public bool ShowLoadoutTemplates;

        protected List<ItemController> m_itemControllers;

        public List<ItemController> ItemControllers {
            get {
                return m_itemControllers;
            }
        }

        public virtual string ItemHeader {
            get {
                return "metaChallenge_itemHeader";
            }
        }

        protected virtual bool validItem(ObjectTemplate template, int level) {
            return template.RequiredLevel == level;
        }

        public virtual void getItems() {
            m_itemControllers = new List<ItemController>();

            if (ShowLoadoutTemplates) {
                string loadoutId = BalanceSettings.getLoadoutTemplate(NewLevel);
                if (loadoutId != null) {
                    ItemController loadout = new ItemController();
                    loadout.ObjectTemplate = ObjectTemplate.Templates[loadoutId];
                    loadout.Loadout = true;
                    m_itemControllers.Add(loadout);
                }
            }

            // DevOnly templates are listed only when getEnvironment returns 1.
            bool debug = CYTATEC.instance.getEnvironment() == 1;
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            foreach(ObjectTemplate template in ObjectTemplate.Templates.Values) {
                if (validItem(template, NewLevel)) {
                    if (!template.DevOnly || debug) {
                            
                        string targetId = UpgradeMatrix.getRoot(template.Id);
                        
                        // Templates whose upgrade root is another id are left out, so only the
                        // root of an upgrade chain appears.
                        if(targetId == template.Id) {
                            ItemController item = new ItemController();
                            item.ObjectTemplate = ObjectTemplate.getActualTemplate(template);
                            this.m_itemControllers.Add(item);
                            
                            // Each listed object also adds a new-building news entry for the home
                            // player, so every getItems call adds these entries again.
                            NewsNewBuilding newsBuilding = new NewsNewBuilding();
                            newsBuilding.init(template.Id);
                            
                            player.NewsData.addEntry(newsBuilding, player);
                        }
                    }
                }
            }

            List<ComponentTemplate> l_sorted = new List<ComponentTemplate>();
            foreach(KeyValuePair<string, ComponentTemplate> pair in ComponentTemplate.ComponentTemplates) {
                if (validItem(pair.Value, NewLevel)) {
                    l_sorted.Add(pair.Value);
                }
            }
            
            l_sorted.Sort ( compareComponent );

            foreach ( ComponentTemplate toAdd in l_sorted ) {
                ItemController item = new ItemController();
                item.ObjectTemplate = toAdd;
                item.Component = true;
                this.m_itemControllers.Add(item);
            }           
        }

        /// <summary>
        /// Sorts by the third cost entry, highest first: costs of 50 and 120 give 120 - 50 = 70, so
        /// t2 goes first. Ties return 0, and List.Sort is not stable, so tied components may come
        /// in any order. Each Cost array needs at least three entries.
        /// </summary>
        private int compareComponent(ComponentTemplate t1, ComponentTemplate t2) {
            int[] cost1 = t1.Cost();
            int[] cost2= t2.Cost();
            if (cost1[2] != cost2[2]) {
                return cost2[2] - cost1[2];
            }
            return 0;
        }
        
        /// <summary>
        /// One grid entry; Component marks component templates and Loadout marks the loadout entry.
        /// </summary>
        public class ItemController
        {
            public ObjectTemplate ObjectTemplate;
            public MechTemplate MechTemplate;
            public bool Component;
            public bool Loadout;
        }
    }
}
