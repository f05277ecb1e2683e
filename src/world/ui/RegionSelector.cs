/*
 * Shows a picker of regions grouped into sections and reports the chosen key through the close
 * callback. Start clones the prefab rows to match the groups and entries in
 * settings.Regions.Templates, labels them with localized names and wires each entry to clicked. It
 * also takes over the global back handler and restores the previous one on destroy. Both the back
 * button and a pick close the picker.
 */
using System.Collections.Generic;
using UnityEngine;
using utils;

namespace world.ui
{
    public class RegionSelector : MonoBehaviour
    {
        public const string ANY = "Any";
        public const string ALL = "All";
        public const string NONE = "none";

        Engine.ProcessManager.Callback m_onBackFurther;

        public delegate void onEvent(string result);
        onEvent m_onClose;
        string m_result;
        string m_type;

        public static GameObject Create(Transform parent, onEvent onClose, string type)
        {
            GameObject obj = NGUIUtils.Create("UI/Game/Alliance Region Selector", 1);
            RegionSelector selector = obj.AddComponent<RegionSelector>();
            selector.m_onClose = onClose;
            selector.m_type = type;
            return obj;
        }

        void Start()
        {
            gameObject.setClick("Button Back", onBack);
            gameObject.setLabel("Label Header", Localizer.lookup("ui", "allianceregions_header", null));
            Transform table = gameObject.getTransform("Scroll View");
            table = table.gameObject.getTransform("Table");
            UITable container = table.GetComponent<UITable>();
            // The prefab holds one group block. Making count - 1 copies of the first block gives
            // one block per template group, and blocks are matched to groups by child index r.
            for (int count = settings.Regions.Templates.Count, i = 1; i < count; ++i)
                table.GetChild(0).gameObject.copy();
            List<string> sortOrder = new List<string>();
            Dictionary<string, string> sortedMappings = new Dictionary<string, string>();
            int r = 0;
            foreach (KeyValuePair<string, List<string>> region in settings.Regions.Templates)
            {
                Transform regionTransform = table.GetChild(r);
                bool special = region.Key == "special";
                regionTransform.gameObject.setLabel("Label Header", Localizer.lookup("regions", region.Key, null));
                regionTransform = regionTransform.gameObject.getTransform("Table");
                UITable regionTable = regionTransform.GetComponent<UITable>();
                int count = region.Value.Count;
                // For the special group with type NONE, one fewer entry row is cloned.
                if (special && m_type == NONE)
                    --count;
                for (int j = 1; j < count; ++j)
                    regionTransform.GetChild(0).gameObject.copy();
                sortOrder.Clear();
                sortedMappings.Clear();
                foreach (string country in region.Value)
                {
                    // In the special group only the entry equal to m_type is listed. The device
                    // region is added after this loop.
                    if (special && country != m_type)
                        continue;
                    //FLOGGING MOLY THE COUNTRIES DON'T GET SORTED ALPHABETICALLY BECAUSE THE COUNTRY KEYS ARE LOCALIZED
                    string name = Localizer.lookup("regions", country, null);
                    // Maps each localized name back to its key, so rows can be sorted by the text
                    // the player reads and still report the key.
                    sortedMappings[name] = country;
                    sortOrder.Add(name);
                }
                // The special group keeps its template order.
                if (!special)
                    sortOrder.Sort();
                int c = 0;
                foreach (string country in sortOrder)
                {
                    string name = sortedMappings[country];
                    new Region(this, regionTransform.GetChild(c++), name, country);
                }
                if (special)
                {
                    string deviceRegion = settings.Regions.getDeviceRegion();
                    // The device-region row reports the raw region key when clicked and shows its
                    // localized name.
                    new Region(this, regionTransform.GetChild(c++), deviceRegion, Localizer.lookup("regions", deviceRegion, null));
                }
                regionTable.repositionNow = true;
                ++r;
            }
            container.repositionNow = true;
            table = container.gameObject.getTransform("Continent");
            table.gameObject.clickButton("Sprite Tab");

            // The previous back handler is saved so that OnDestroy can put it back once this
            // picker goes away.
            m_onBackFurther = Engine.ProcessManager.onBack;
            Engine.ProcessManager.onBack = onBackButton;
        }

        void onBackButton(object data)
        {
            onBack();
        }

        /// <summary>
        /// Unity defers Destroy to the end of the frame, so the callback runs before OnDestroy
        /// restores the back handler. m_result is null when nothing was picked.
        /// </summary>
        void onBack()
        {
            Destroy(gameObject);
            m_onClose(m_result);
        }

        void OnDestroy()
        {
            Engine.ProcessManager.onBack = m_onBackFurther;
            m_onBackFurther = null;
        }

        public void clicked(string key)
        {
            m_result = key;
            onBack();
        }

        class Region
        {
            string m_key;               
            RegionSelector m_selector;

            /// <summary>
            /// key is what a click reports, while name is only displayed.
            /// </summary>
            public Region(RegionSelector selector, Transform parent, string key, string name)
            {
                m_key = key;
                m_selector = selector;
                parent.gameObject.setLabel("Label", name);
                parent.gameObject.setClick(onClicked, true);
            }
            
            void onClicked()
            {
                m_selector.clicked(m_key);
            }
        }
    }
}
