/*
 * Base class for a sorted list of component templates shown in the loadout bay, with virtual hooks
 * that let subclasses decide what is listed, labelled, costed and executed. getComponents rebuilds
 * the list through the addComponents hook and sorts it with sortComponents. The base hook adds
 * nothing, so the base class always reports an empty list. getComponent, getIndex and Normalise
 * read that list, so getComponents must run before them, and dispose sets it to null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace world.ui.mechbay
{
    public class Storage
    {
        protected List<settings.ComponentTemplate> m_components;
        protected LoadoutBay m_bay;

        public Storage(GameObject stats, LoadoutBay bay)
	    {
            m_bay = bay;
	    }

        /// <summary>
        /// Returns whether any component was found. The list is replaced on every call and sorted
        /// only when it is non-empty.
        /// </summary>
        public bool getComponents(Mech mech, string type, bool showMore)
        {
            m_components = new List<settings.ComponentTemplate>();
            addComponents(mech, type, showMore);
            if (m_components.Count > 0)
            {
                m_components.Sort(sortComponents);
                return true;
            }

            return false;
        }

        public int Count
        {
            get { return m_components.Count; }
        }

        public virtual bool isInventory
        {
            get { return false; }
        }

        /// <summary>
        /// Wraps negative indices by adding Count until they are non-negative: -1 with 5 components
        /// gives 4. Non-negative indices are returned unchanged, and an empty list gives 0.
        /// </summary>
        public int Normalise(int index)
        {
            if (m_components.Count > 0)
            {
                while (index < 0)
                {
                    index += m_components.Count;
                }

                return index;
            }

            return 0;
        }

        public virtual string getButtonLabel(int index, settings.ComponentTemplate template, Mech mech)
        {
            return null;
        }

        public virtual void setItemStats(settings.ComponentTemplate template, Mech mech)
        {
        }

        public settings.ComponentTemplate getComponent(int index)
        {
            return m_components[index];
        }

        /// <summary>
        /// Compares by reference. A template not in the list gives 0, the same result as the first
        /// entry.
        /// </summary>
        public int getIndex(settings.ComponentTemplate template)
        {
            for (int i = 0; i < m_components.Count; i++)
            {
                if (m_components[i] == template)
                {
                    return i;
                }
            }

            return 0;
        }

        public void dispose()
        {
            m_components.Clear();
            m_components = null;
        }

        public virtual void execute(settings.ComponentTemplate template, MechBayController controller)
        {
        }

        public virtual void setCost(settings.ComponentTemplate template)
        {
        }

        public virtual int[] getCost(settings.ComponentTemplate template)
        {
            return null;
        }

        public virtual int getRequiredXP(settings.ComponentTemplate template)
        {
            return 0;
        }

        public virtual int[] getSellCost(settings.ComponentTemplate template)
        {
            return null;
        }

        protected virtual bool buttonActive(int index, ref string text)
        {
            return false;
        }

        protected virtual void addComponents(Mech mech, string type, bool showMore)
        {
        }

        /// <summary>
        /// A template qualifies only if its Type equals the requested slot type and it reports
        /// itself valid for the mech's template id.
        /// </summary>
        protected virtual bool valid(Mech mech, string type, settings.ComponentTemplate template)
        {
            if (template.Type != type)
            {
                return false;
            }

            if (!template.isValidFor(mech.Template.Id))
            {
                return false;
            }
            
            return true;
        }

        protected virtual bool SortBlackMarket
        {
            get { return true; }
        }

        /// <summary>
        /// Puts black-market-only templates first when SortBlackMarket is true. Ties go by higher
        /// RequiredSlotLevel first, then lower rarity index first, then cost entries 2, 0 and 1 in
        /// descending order. Templates equal on all of these compare as 0. For example, templates
        /// at levels 3 and 1 sort with the level 3 one first.
        /// </summary>
        private int sortComponents(settings.ComponentTemplate t1, settings.ComponentTemplate t2)
        {
            if (SortBlackMarket)
            {
                if (t1.BlackMarketOnly != t2.BlackMarketOnly)
                {
                    return t1.BlackMarketOnly ? -1 : 1;
                }
            }

            if (t1.RequiredSlotLevel != t2.RequiredSlotLevel)
            {
                return t2.RequiredSlotLevel - t1.RequiredSlotLevel;
            }

            int rarity1 = settings.ClientSettings.rarityIndex(t1.Rarity);
            int rarity2 = settings.ClientSettings.rarityIndex(t2.Rarity);
            if (rarity1 != rarity2)
            {
                return rarity1 - rarity2;
            }

            int[] cost1 = t1.Cost();
            int[] cost2 = t2.Cost();
            if (cost1[2] != cost2[2])
            {
                return cost2[2] - cost1[2];
            }
            else if (cost1[0] != cost2[0])
            {
                return cost2[0] - cost1[0];
            }
            else if (cost1[1] != cost2[1])
            {
                return cost2[1] - cost1[1];
            }
            
            return 0;
        }
    }
}
