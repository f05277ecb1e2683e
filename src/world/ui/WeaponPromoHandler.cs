/*
 * Builds an in-game promo popup that offers up to a handful of weapons from a bundle template,
 * lets the player pick one row, and sells that single item at a possibly discounted price.
 * initPrefab loads the bundle, and addWeapons, through getItems, chooses the item ids and builds
 * one Rung per table row. clicked(0) then selects the first row, and each later row click calls
 * clicked again. That call refreshes m_cost, m_items and m_purchaseData, which the inherited
 * purchase flow reads. showQueryPopup and onPurchaseQueryResult then charge m_cost and either
 * equip the item on its matching mech or log it as a news entry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using utils;
using Platform;
using settings;
using rpc;
using world.ui.mechbay;
using combat;
using Engine;

namespace world.ui
{
    class WeaponPromoHandler : InGameItemPromoIntroHandler
    {
        /// <summary>
        /// One entry per visible table row, in display order; a row's list position is the index
        /// passed to clicked.
        /// </summary>
        List<Rung> m_rungs;
        BundleTemplate m_bundleTemplate;

        /// <summary>
        /// Discount fraction from the "percentoff" promo parameter; 0 when the parameter is absent.
        /// </summary>
        float m_percentOff;


        /// <summary>
        /// Candidate black-market weapon used only while getItems ranks and picks items.
        /// </summary>
        private class Weapon
        {
            public const int TYPE_CHAIN = 1;
            public const int TYPE_STRUCTURE = 2;
            public const int TYPE_SHOTGUN = 3;
            public const int TYPE_SNIPER = 4;
            public const int TYPE_MAX = 5;
            public string Id;
            public int Owned;
            /// <summary>
            /// Stays 0 when none of the four categories matches, so such weapons form their own
            /// group, type 0, when items are picked.
            /// </summary>
            public int Type;
            public int Cost;
            /// <summary>
            /// DPS of this weapon minus the DPS of the weapon currently equipped on the matching
            /// mech; 0 when that mech has no equipped weapon to compare.
            /// </summary>
            public float DPSDiff;
        }

        public WeaponPromoHandler()
        {
        }

        /// <summary>
        /// Uses the promotion's own prefab when it names one, otherwise the default popup prefab.
        /// </summary>
        public override string getPrefab(Promotion promotion)
        {
            string s = promotion.getPrefab();

            if (s != null)
                return s;

            return "UI/Game/PromoPopup";
        }

        /// <summary>
        /// Binds one table row to a component: it fills the row's stat labels and limit portraits
        /// and sends its clicks back to the handler.
        /// </summary>
        class Rung
        {
            public ComponentTemplate Template;
            WeaponPromoHandler m_handler;
            Transform m_parent;
            int m_index;
            public Rung(Transform parent, WeaponPromoHandler handler, ComponentTemplate template, int index)
            {
                m_parent = parent;
                m_handler = handler;
                Template = template;

                NGUIUtils.setClick(parent.gameObject, onClicked, true);

                Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                // Stats are computed against the mech the component would fit, so values can
                // reflect that mech.
                string key = player.MechData.getMatch(template, 0);

                Mech mech = player.MechData.getMech(key);

                int i = 0;

                Transform t = UnityUtils.getTransform(parent.gameObject, "Stats");

                List<ComponentUtils.Stat> stats = ComponentUtils.getStats(template, mech);

                // Fills header/value label pairs until stats or child slots run out; e.g. 3 stats
                // with 5 children under "Stats" leaves i at 3, and the loop below hides children 3
                // and 4.
                foreach (ComponentUtils.Stat stat in stats)
                {
                    NGUIUtils.setLabel(t.gameObject, "Label StatHeader " + (i + 1), stat.Name);
                    NGUIUtils.setLabel(t.gameObject, "Label Stat " + (i + 1), stat.getValue());
                    ++i;
                    if (i >= t.childCount)
                        break;
                }

                for (; i < t.childCount; ++i)
                    t.GetChild(i).gameObject.SetActive(false);


                t = UnityUtils.getTransform(parent.gameObject, "Table");

                GameUtils.addLimitPortraits(t, template);

                m_index = index;
            }

            void onClicked()
            {
                m_handler.clicked(m_index);
            }

            /// <summary>
            /// Swaps the row's "Highlighted" and "Normal" children so exactly one of the two is
            /// active.
            /// </summary>
            public void highight(bool on)
            {
                Transform t = UnityUtils.getTransform(m_parent.gameObject, "Highlighted");
                UnityUtils.setActive(t, on);

                t = UnityUtils.getTransform(m_parent.gameObject, "Normal");
                UnityUtils.setActive(t, !on);
            }
        }

        public override void initPrefab(Promotion promotion, Transform promoTransform)
        {
            // Ordering matters here: m_bundleTemplate must be loaded before the labels and
            // addWeapons use it. m_rungs must exist and m_percentOff must be set before clicked(0)
            // applies the discount.
            base.initPrefab(promotion, promoTransform);

            UIWidget w = promoTransform.gameObject.GetComponent<UIWidget>();
            w.SetAnchor(NGUIUtils.UiCam.transform);

            m_promoTransform = promoTransform;

            string bundle = promotion.getCustomParam("bundleid");

            m_bundleTemplate = BundleTemplate.getTemplate(bundle);

            string cost = promotion.getCustomParam("cost");

            // Any value read here is later replaced, because clicked(0) recomputes m_cost from the
            // selected row.
            if (cost != null)
                m_cost = int.Parse(cost); 

            // Turned on for the 3D weapon previews and turned off again in Destroy.
            NGUIUtils.enableItemCamera(true, true);

            NGUIUtils.setLabel(promoTransform.gameObject, "Label Title", Localizer.lookup(m_bundleTemplate.Title));
            NGUIUtils.setLabel(promoTransform.gameObject, "Label Header", Localizer.lookup(m_bundleTemplate.Header));

            Transform t = UnityUtils.getTransform(promoTransform.gameObject, "Quad");
            t.gameObject.SetActive(false);

            addWeapons(promotion, promoTransform, m_bundleTemplate);        

            t = UnityUtils.getTransform(promoTransform.gameObject, "Button Purchase");
            addInflunceIcon(t.gameObject);

            string percentOff = promotion.getCustomParam("percentoff");

            m_percentOff = 0.0f;

            t = UnityUtils.getTransform(promoTransform.gameObject, "Discount");
            t.gameObject.SetActive(percentOff != null);

            if (percentOff != null)
            {
                // Parsed with the invariant culture so a value like "0.25" reads the same under
                // every locale; the label then shows 25.
                m_percentOff = float.Parse(percentOff, System.Globalization.CultureInfo.InvariantCulture);
                NGUIUtils.setLabel(t.gameObject, "Label Percent", Localizer.lookup("ui", "promo_discount", Localizer.sub("value", Mathf.RoundToInt(m_percentOff * 100.0f).ToString())));
            }

            // Preselects the first row so a price and an item are set before the player clicks
            // anything.
            clicked(0);
        }

        public override void Destroy()
        {     
            // Undoes the item camera enabled in initPrefab.
            NGUIUtils.enableItemCamera(true, false);
            base.Destroy();
        }

        protected override string PurchaseQueryPopupBody(int cost)
        {
            return Localizer.lookup(m_bundleTemplate.QueryBody, Localizer.sub("value", cost.ToString()));
        }

        protected override string PurchaseQueryPopupHeader
        {
            get { return Localizer.lookup(m_bundleTemplate.QueryHeader); }
        }

        /// <summary>
        /// Left empty; the rows are built by addWeapons instead.
        /// </summary>
        protected override void addBundle(global::settings.BundleTemplate bundleTemplate, Transform promoTransform, List<ItemStats> itemStats)
        {
        }

        /// <summary>
        /// Highlights only the row at index and prices it. With a cost of 250 and m_percentOff
        /// 0.15, 250 - 37.5 = 212.5 floors to 212. m_items is replaced by the single chosen id, so
        /// the purchase always concerns one item.
        /// </summary>
        public void clicked(int index)
        {          
            int i = 0;
            foreach (Rung r in m_rungs)
            {
                r.highight(index == i);
                if (index == i)
                {
                    m_cost = CostUtils.nonZeroCost(r.Template.Cost());
                    m_cost = Mathf.FloorToInt(m_cost - m_cost * m_percentOff);

                    m_items = new List<string>() { r.Template.Id };
                    m_purchaseData["items"] = m_items;

                    Transform t = UnityUtils.getTransform(m_promoTransform.gameObject, "Button Purchase");
                    NGUIUtils.setLabel(t.gameObject, "Label", m_cost.ToString());
                }

                ++i;            
            }
        }

        /// <summary>
        /// Returns the ids to show: a fixed list from the bundle, or, for BlackMarketFit bundles,
        /// up to three weapons picked from all black-market-only weapons.
        /// </summary>
        string[] getItems(global::settings.BundleTemplate bundleTemplate)
        {
            if (bundleTemplate.BlackMarketFit)
            {
                //grab all the BlackMarketOnly weapons

                Dictionary<string, WeaponTemplate> weapons = new Dictionary<string,WeaponTemplate>();

                // Caches, per matching mech id, the weapon template currently equipped there, or
                // null if the loadout has no weapon slot, so each mech's loadout is read once.
                Player player = Player.getPlayer(UserSerialization.ELocation.Home);


                List<Weapon> blackWeapons = new List<Weapon>();

                foreach (KeyValuePair<string, ComponentTemplate> p in ComponentTemplate.ComponentTemplates)
                {

                    if (p.Value.Type == "Weapon" && p.Value.BlackMarketOnly)
                    {                      
                        // Keeps only weapons whose non-zero cost sits at index 2, matching the
                        // Cost()[2] price taken below.
                        if (CostUtils.nonZeroIndex(p.Value.Cost()) != 2)
                            continue;//don't offer anything not at the top level of the store

                        string matchId = player.MechData.getMatch(p.Value, 0);

                        // Weapons that match no mech are never offered.
                        if (matchId != null)
                        {
                            if (!weapons.ContainsKey(matchId))
                            {
                                var dic = player.MechData.getLoadout(matchId);
                                string weaponType = Player.getComponentTypeIndex("Weapon").ToString();
                                if (dic.ContainsKey(weaponType))
                                {
                                    object l = dic[weaponType];

                                    weapons[matchId] = WeaponTemplate.getTemplate(ComponentTemplate.ComponentTemplates[l.ToString()].Weapon);
                                }
                                else
                                {
                                    weapons[matchId] = null;
                                }
                            }

                            float dps = 0.0f; 

                            if (weapons[matchId] != null)
                                dps = weapons[matchId].DPS();

                            Weapon weapon = new Weapon();
                            weapon.Id = p.Key;
                            weapon.Owned = player.inventoryCount(p.Key);

                            WeaponTemplate template = WeaponTemplate.getTemplate(p.Value.Weapon);

                            // Categories are checked in this order, so a weapon with a windup
                            // counts as chain even if it also targets structures.
                            if (template.Windup != 0.0f)
                                weapon.Type = Weapon.TYPE_CHAIN;                           
                            else if (template.TargetStructure)
                                weapon.Type = Weapon.TYPE_STRUCTURE;
                            else if (template.TargetSniper)
                                weapon.Type = Weapon.TYPE_SNIPER;
                            else if (template.Angle != 0.0)
                                weapon.Type = Weapon.TYPE_SHOTGUN;

                            weapon.DPSDiff = dps > 0.0f ? template.DPS() - dps : 0.0f;
                            weapon.Cost = p.Value.Cost()[2];

                            blackWeapons.Add(weapon);
                        }
                    }
                }

                // Sorts by larger DPS gain first; when the rounded gap is zero, fewer owned copies
                // come first.
                blackWeapons.Sort((w1, w2) => {
                    if (w1.DPSDiff != w2.DPSDiff)
                        return Mathf.RoundToInt(w2.DPSDiff - w1.DPSDiff);

                    return w1.Owned - w2.Owned; 

                });//most DPS intersted, most owned least interested


                m_cost = 0;

                int count = 3;

                // Each pass takes the first-ranked weapon of every type. getNext always returns
                // the same first match, so each type adds at most one id; a later pass then finds
                // nothing new and ends the loop. The result is between 0 and 3 items.
                while (m_items.Count < count)
                {
                    bool foundOne = false;
                    for (int type = 0; type < Weapon.TYPE_MAX; ++type)
                    {
                        Weapon w = getNext(blackWeapons, type);
                        if (w != null && !m_items.Contains(w.Id))
                        {
                            m_items.Add(w.Id);
                            foundOne = true;
                            // Sums the picked weapons' prices; clicked later replaces this with
                            // the selected row's price.
                            m_cost += w.Cost;
                            if (m_items.Count >= count)
                                break;
                        }
                    }

                    if (!foundOne)
                        break;

                }

            }
            else
            {

                m_items = new List<string>(bundleTemplate.Items);
            }

            return m_items.ToArray();
        }

        /// <summary>
        /// Returns the first weapon of the given type in list order, which after sorting is the
        /// highest ranked, or null if none has it.
        /// </summary>
        Weapon getNext(List<Weapon> weapons, int type)
        {
            foreach (Weapon w in weapons)
            {
                if (w.Type == type)
                    return w;
            }

            return null;
        }

        /// <summary>
        /// Puts item n into child n of "Table", adding a 3D preview and rarity effect, then hides
        /// unused children. The table needs at least as many children as there are items.
        /// </summary>
        void addWeapons(Platform.Promotion promotion, Transform promoTransform, global::settings.BundleTemplate bundleTemplate)
        {
            string[] items = getItems(bundleTemplate);

            m_rungs = new List<Rung>();

            Transform weaponsTransform = UnityUtils.getTransform(promoTransform.gameObject, "Table");
            int i = 0;



            foreach (string id in items)
            {
                Transform t = weaponsTransform.GetChild(i);

                ComponentTemplate ct = ComponentTemplate.ComponentTemplates[id];

                NGUIUtils.setLabel(t.gameObject, "Label Name", ct.Name);

                string model = null;

                // Weapons are previewed with their weapon template's model; other components use
                // their own template.
                if (ct.Type == "Weapon")
                {
                    WeaponTemplate wt = WeaponTemplate.Templates[ct.Weapon];
                    model = wt.Model;

                }
                else
                    model = ct.Template;

                // The scale, position and rotation values below place the preview within the row
                // layout.
                GameObject quad = UnityUtils.createDisplayObject(t, model, ct.DisplayScale * 1.8f);

                UnityUtils.SetLayer(quad, NGUIUtils.LAYER_FOREGROUND_OBJECT);
                quad.transform.localPosition = new Vector3(-120.0f, -20.0f, 0.0f);
                quad.transform.localRotation = Quaternion.Euler(0.0f, 90.0f, 0.0f);

                GameObject rarityFX = ComponentList.addRarityFX(t, ct, 300.0f, NGUIUtils.LAYER_FOREGROUND_OBJECT);

                rarityFX.transform.localScale = new Vector3(300.0f, 230.0f, 1.0f);
                rarityFX.transform.localPosition = new Vector3(-60.0f, -10.0f, 0.0f);

                m_rungs.Add(new Rung(t, this, ct, i));

                ++i;
            }

            for (; i < weaponsTransform.childCount; ++i)
            {
                weaponsTransform.GetChild(i).gameObject.SetActive(false);
            }
        }

        protected override bool canPurchasePromo()
        {
            return true;
        }

        /// <summary>
        /// A single matching mech gets a plain purchase popup; zero or several matches get a yes/no
        /// popup.
        /// </summary>
        protected override void showQueryPopup()
        {  
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);

            // m_items holds just the selected id, set by clicked.
            ComponentTemplate ct = ComponentTemplate.ComponentTemplates[m_items[0]];

            int m = player.MechData.numMatches(ct, 0);
            PopupLayer.EType type = m == 1 ? PopupLayer.EType.Purchase : PopupLayer.EType.YesNo;
            ConfirmPurchaseController.Create(ct, type, m_promoTransform.gameObject, onPurchaseQueryResult, ct, new List<Camera>() {NGUIUtils.UiCam});     
        }

        void onPurchaseQueryResult(PopupLayer.EResult result, object data)
        {  
            // Any result other than No proceeds to charge m_cost, the discounted price of the
            // selected row.
            if (result != PopupLayer.EResult.No)
            {
                Player player = Player.getPlayer(UserSerialization.ELocation.Home);

                ComponentTemplate ct = ComponentTemplate.ComponentTemplates[m_items[0]];
                if (player.spend(CostUtils.createCosts(m_cost), Player.EUpdateResourcesContext.Promo, m_promotion.id) == Player.EBuyResult.Success)
                {
                    player.addToInventory(ct.Id, 1);

                    // Three equips the new item right away on its first matching mech. Every other
                    // accepted result only adds a new-item news entry.
                    if (result == PopupLayer.EResult.Three)
                    {
                        string mechId = player.MechData.getMatch(ct, 0);

                        int index = Player.getComponentTypeIndex(ct.Type);

                        player.MechData.setLoadout(mechId, index, ct.Id);

                        Mechs.equip(mechId, ct.Id);
                    }
                    else
                    {
                        NewsNewInventoryItem m_newItem = new NewsNewInventoryItem();
                        m_newItem.init(ct.Id);
                        player.NewsData.addEntry(m_newItem, player);
                    }

                    // The cache is saved only after a successful spend, so a failed payment
                    // changes nothing.
                    UserSerialization.savePlayerForCache();
                }

                // Runs for any non-No result, whether or not the spend succeeded.
                onPopupButton();
            }
        }


    }
}
