/*
 * Draws the mech bay's four loadout slots (Weapon, Ability, Frame, Core) for the current mech and
 * routes clicks on them to a ComponentList. setCurrentRig reads the home player's loadout and
 * calls updateType for each slot. updateType clears old models and icons, then shows the equipped
 * component's model and colour, a grey empty slot, or a grey locked slot with research or lock
 * icons and a research timer. Each slot gets a new Panel or LockedPanel stored by slot name, and
 * updateResearch walks those panels to refresh timers. Loadout changes redraw the current mech,
 * and equipped-component selection highlights the matching slot.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;
using utils;

namespace world.ui.mechbay
{
    public class Slots
    {
        /// <summary>
        /// Click target for one slot. The constructor used decides whether a click reports the
        /// equipped template or the slot type to the ComponentList.
        /// </summary>
        private class Panel
        {
            protected ComponentList m_list;
            private settings.ComponentTemplate m_template;
            protected string m_type;

            public Panel(GameObject parent, settings.ComponentTemplate template, ComponentList list)
            {
                Parent = parent;
                m_list = list;
                m_template = template;
                parent.setClick(onTemplateClicked, true);
            }

            public Panel(GameObject parent, string type, ComponentList list)
            {
                Parent = parent;
                m_type = type;
                m_list = list;
                parent.setClick(onTypeClicked, true);
            }

            public GameObject Parent { get; private set; }

            #region Callbacks
            void onTemplateClicked()
            {
                m_list.equippedTemplateClicked(m_template);
            }

            protected virtual void onTypeClicked()
            {
                m_list.slotTypeClicked(m_type);
            }
            #endregion
        }

        /// <summary>
        /// Behaves like Panel, except that clicking an empty slot reports it through
        /// lockedSlotTypeClicked.
        /// </summary>
        private class LockedPanel : Panel
        {
            public LockedPanel(GameObject parent, settings.ComponentTemplate template, ComponentList list) : base(parent, template, list) { }

            public LockedPanel(GameObject parent, string type, ComponentList list) : base(parent, type, list) { }

            protected override void onTypeClicked()
            {
                m_list.lockedSlotTypeClicked(m_type);
            }
        }

        /// <summary>
        /// Name given to each spawned component model so disposeModels can find and remove it
        /// later.
        /// </summary>
        private const string ModelName = "COMPONENT_MODEL";

        /// <summary>
        /// Keyed by slot type name. Every updateType replaces its entry, so the dictionary holds at
        /// most one panel per slot.
        /// </summary>
        private Dictionary<string, Panel> m_panels;
        private ComponentList m_list;
        private GameObject m_slots;
        private Mech m_mech;

        public Slots(GameObject parent, ComponentList list)
        {
            Transform slotsParent = parent.getTransform("Slots");
            m_slots = slotsParent.gameObject.getTransform("UIGrid").gameObject;
            UIDispatcher.Instance.OnMechLoadoutChanged += onMechLoadoutChanged;
            UIDispatcher.Instance.OnEquippedComponentSelected += onEquippedComponentSelected;

            m_panels = new Dictionary<string, Panel>();
            m_list = list;
        }


        /// <summary>
        /// Removes spawned models from all four slots before dropping references. Afterwards the
        /// instance cannot be reused, because m_slots and m_mech are null.
        /// </summary>
        public void dispose()
        {
            disposeModels(m_slots.getTransform("Weapon").gameObject);
            disposeModels(m_slots.getTransform("Ability").gameObject);
            disposeModels(m_slots.getTransform("Frame").gameObject);
            disposeModels(m_slots.getTransform("Core").gameObject);

            m_panels = null;
            m_list = null;
            m_slots = null;
            m_mech = null;

            UIDispatcher.Instance.OnMechLoadoutChanged -= onMechLoadoutChanged;
            UIDispatcher.Instance.OnEquippedComponentSelected -= onEquippedComponentSelected;
        }

        /// <summary>
        /// Stores the mech first because updateType and updateResearch read m_mech.Id. The loadout
        /// maps slot type to equipped template, and a missing key means the slot is empty.
        /// </summary>
        public void setCurrentRig(Mech mech)
        {
            m_mech = mech;
            
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            var loadout = player.getMechLoadout(mech, false, false);

            updateType(loadout, "Weapon");
            updateType(loadout, "Ability");
            updateType(loadout, "Frame");
            updateType(loadout, "Core");
        }

        #region callbacks
        /// <summary>
        /// Redraws whichever mech was last set, so it relies on setCurrentRig having run at least
        /// once.
        /// </summary>
        void onMechLoadoutChanged()
        {
            setCurrentRig(m_mech);
        }

        /// <summary>
        /// The event data must be a slot type string such as "Weapon"; any other object type makes
        /// the cast throw.
        /// </summary>
        void onEquippedComponentSelected(object data)
        {
            setHighlight((string)data);
        }
        #endregion

        /// <summary>
        /// Turns on the toggle of the child named type and turns every other one off; an unknown
        /// name leaves all slots unhighlighted. Every child of the grid needs a UIToggle.
        /// </summary>
        void setHighlight(string type)
        {
            foreach (Transform child in m_slots.transform)
            {
                var toggle = child.GetComponent<UIToggle>();
                toggle.value = child.name == type;
            }
        }

        /// <summary>
        /// Refreshes the timers of slots under research without rebuilding them. Remaining time and
        /// progress come back through ref parameters for this mech and slot. Only while time
        /// remains is the fill set to 1 minus progress and the label set to the formatted time:
        /// progress 0.25 gives a fill of 0.75. It does not change the timer's visibility, which
        /// updateType decides.
        /// </summary>
        public void updateResearch(float time)
        {
            foreach(var panel in m_panels)
            {
                // Unity's overloaded equality reports a destroyed GameObject as null, so this
                // check also skips slots whose object was destroyed after the panel was stored.
                if(panel.Value.Parent == null)
                {
                    continue;
                }
                
                Transform timer = panel.Value.Parent.getTransform("Timer");
                if(timer == null)
                {
                    continue;
                }

                settings.BalanceSettings.LoadoutSlot loadout = settings.BalanceSettings.getLoadoutSlot(panel.Key);
                float progress = 0.0f;
                long timeLeft = 0;

                loadout.getRemainingUpgradeTime(m_mech.Id, panel.Key, ref timeLeft, ref progress);

                bool isResearching = timeLeft > 0;
                if(isResearching)
                {
                    UISprite sprite = timer.gameObject.getTransform("Sprite Filled").GetComponent<UISprite>();
                    sprite.fillAmount = 1.0f - progress;
                    timer.gameObject.setLabel("Label", utils.TimeUtils.format(timeLeft));
                }

            }
        }

        /// <summary>
        /// Removes both spawned children by name and skips any that are missing. GameObject.Destroy
        /// defers the actual destruction until the end of the frame.
        /// </summary>
        void disposeModels(GameObject parent)
        {
            Transform model = parent.getTransform(ModelName);
            if (model != null)
            {
                GameObject.Destroy(model.gameObject);
            }

            model = parent.getTransform("RARITY_MODEL");
            if (model != null)
            {
                GameObject.Destroy(model.gameObject);
            }
        }

        /// <summary>
        /// Rebuilds one slot from scratch. The lock icon, research icon and timer are hidden first,
        /// so each case below turns on only what it needs.
        /// </summary>
        void updateType(Dictionary<string, settings.ComponentTemplate> loadout, string type)
        {
            Transform parent = m_slots.getTransform(type);
            Transform lockedIcon = parent.gameObject.getTransform("Locked");
            Transform researchIcon = parent.gameObject.getTransform("Research");
            Transform timer = parent.gameObject.getTransform("Timer");

            lockedIcon.gameObject.SetActive(false);
            researchIcon.gameObject.SetActive(false);
            timer.gameObject.SetActive(false);

            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            // A slot level of 0 selects the LockedPanel for an empty slot and the locked or
            // research icon handling further down.
            int slotLevel = player.MechData.getComponentSlotLevel(m_mech.Id, Player.getComponentTypeIndex(type));
            UISprite sprite = parent.GetComponent<UISprite>();
            UIButton button = parent.GetComponent<UIButton>();

            // Old models are removed before a new one is added, so a re-equipped slot does not end
            // up holding two models.
            disposeModels(parent.gameObject);
            settings.ComponentTemplate template = null;
            bool isSet = loadout.TryGetValue(type, out template);
            // The cases run in priority order. An equipped component wins even at slot level 0; an
            // empty slot at level 0 gets a LockedPanel; any other empty slot gets a plain Panel.
            if (isSet)
            {
                m_panels[type] = new Panel(parent.gameObject, template, m_list);

                float modelScale = 1.0f;
                // modelScale is 1, so the model uses the template's DisplayScale unchanged. It is
                // then moved to the UI object layer, offset and given a fixed tilt so it renders
                // inside the slot.
                GameObject modelParent = UnityUtils.createDisplayObject(parent, template.getModelTemplate(), template.DisplayScale*modelScale);
                modelParent.name = ModelName;

                UnityUtils.SetLayer(modelParent, NGUIUtils.LAYER_UI_OBJECT);
                modelParent.transform.localPosition = template.displayOffset();
                modelParent.transform.localRotation = Quaternion.Euler(15f, 135f, -15f);
                template.modifyModel(modelParent);

                sprite.color = template.getColor();
                // The level label is a localized roman-numeral key built from the template's
                // required slot level: level 3 looks up "roman_3" in "ui".
                parent.gameObject.setLabel("Label Level", Localizer.lookup("ui", "roman_"+ template.RequiredSlotLevel.ToString()));
                ComponentList.addRarityFX(parent, template, 160, NGUIUtils.LAYER_UI_OBJECT);
            }
            else if (slotLevel == 0)
            {
                m_panels[type] = new LockedPanel(parent.gameObject, type, m_list);

                sprite.color = new Color(0.35f, 0.35f, 0.35f);
                parent.gameObject.setLabel("Label Level", string.Empty);
            }
            else
            {
                m_panels[type] = new Panel(parent.gameObject, type, m_list);

                sprite.color = new Color(0.35f, 0.35f, 0.35f);
                parent.gameObject.setLabel("Label Level", string.Empty);
            }

            // Copies the chosen tint to the button's default colour, so the button's state tinting
            // returns to this colour.
            button.defaultColor = sprite.color;

            bool isResearching = false;
            // Research is checked only for empty slots, passing slotLevel - 1 as the level (-1 at
            // level 0). Here progress is written directly as the timer fill.
            if(!isSet)
            {
                float progress = 0.0f; 
                settings.BalanceSettings.LoadoutSlot loadoutSlot = settings.BalanceSettings.getLoadoutSlot(type);
                isResearching = player.Research.getRemainingUpgradeTime(loadoutSlot, m_mech.Id, slotLevel - 1, out progress) > 0;
                if(isResearching)
                {
                    timer.gameObject.SetActive(true);
                    UISprite timerSprite = timer.gameObject.getTransform("Sprite Filled").GetComponent<UISprite>();
                    timerSprite.fillAmount = progress;
                }
                
            }

            // A level 0 slot shows the localized type name as its title. Its icon becomes research
            // when the mech's template can purchase this slot and no research is running, becomes
            // locked when it cannot, and stays as it is while research runs.
            if (slotLevel == 0)
            {
                parent.gameObject.setLabel("Label Title", Localizer.lookup("components", type));

                Transform iconParent = parent.gameObject.getTransform("Sprite Icon");
                sprite = iconParent.GetComponent<UISprite>();
                bool canPurchase = settings.BalanceSettings.canPurchase(m_mech.Template.Id, type);
                if (!isResearching && canPurchase)
                {
                    sprite.spriteName = "ic_Research";
                    researchIcon.gameObject.SetActive(true);
                }
                else if (!isResearching)
                {
                    lockedIcon.gameObject.SetActive(true);
                    sprite.spriteName = "ic_Locked";
                }
            }
            else
            {
                parent.gameObject.setLabel("Label Title", settings.ComponentTemplate.componentHeader(type, slotLevel));
            }
        }
    }
}
