/*
 * Shows the items unlocked at a new level in a grid over a blurred background, with their 3D
 * models turning in place. Create gathers the items through LevelupItems first and opens the
 * LevelUp UI only if there is at least one. Otherwise it reports the command-rank update as
 * finished and runs onClosed straight away. Start fills one prebuilt grid widget per item and
 * removes the spare ones. Closing by button, back key or item click destroys MainScreen, which is
 * this object. OnDestroy then tidies up and runs onClosed, unless an item click opened another
 * screen.
 */
using System;
using System.Collections.Generic;
using combat;
using Engine;
using Engine.audio;
using net;
using settings;
using UI;
using units;
using units.states;
using UnityEngine;
using utils;

namespace world.ui
{
    public class LevelupController : MonoBehaviour {
        protected const float SCREEN_DELAY = 0.75f;

        protected System.Action m_onClosed;
        /// <summary>
        /// Callback returned by setOnBack in Start and handed back to setOnBack in OnDestroy.
        /// </summary>
        private ProcessManager.Callback m_onBackFurther;
        
        public GameObject MainScreen;
        
        private GameObject m_blurredBackground;

        protected LevelupItems m_levelUpItems;
        protected List<GameObject> m_displayObjects;
        /// <summary>
        /// Maps each grid widget to its item so onItemClick can find what was clicked.
        /// </summary>
        private Dictionary<GameObject, LevelupItems.ItemController> m_mapping;
        private ObjectLocalRotator m_rotator;
        private int m_newLevel;
        /// <summary>
        /// Each onItemClick branch clears this, so OnDestroy skips m_onClosed when the click opened
        /// another screen.
        /// </summary>
        private bool m_sendClosed = true;

        /// <summary>
        /// onClosed must not be null, because it is called unguarded here when there are no items
        /// and again in OnDestroy. commandRank picks the command-rank item filter and controller,
        /// and it also turns off the loadout entry.
        /// </summary>
        public static void Create(int newLevel, bool commandRank, System.Action onClosed) {
            LevelupItems myItems = commandRank ? (LevelupItems) new CommandRankLevelupItems() : new LevelupItems();
            myItems.NewLevel = newLevel;
            myItems.ShowLoadoutTemplates = !commandRank;
            myItems.getItems();
            
            if (myItems.ItemControllers.Count > 0) {
                GameObject obj = NGUIUtils.Create("UI/Game/LevelUp", 1);
                LevelupController script = commandRank ? obj.AddComponent<CommandRankLevelupController>() : obj.AddComponent<LevelupController>();
                // MainScreen is the same object the component sits on, so destroying it also ends
                // this controller.
                script.MainScreen = obj;
                script.m_onClosed = onClosed;
                script.m_newLevel = newLevel;
                script.m_levelUpItems = myItems;
                NGUIUtils.setTarget(obj, obj);
            } else {
                if (WorldDispatcher.instance.OnCommandRankUpdateFinished != null)
                    WorldDispatcher.instance.OnCommandRankUpdateFinished();
                onClosed();
            }
        }

        /// <summary>
        /// A blur prepared before Create can be left here. The next Awake adopts it instead of
        /// building one and then clears the field, so only one screen takes it.
        /// </summary>
        public static GameObject GlobalBackground = null;
        private void Awake ()
        {
            BlurredBackBufferDeferred script = null;
            if (GlobalBackground != null) {
                m_blurredBackground = GlobalBackground;
                script = m_blurredBackground.GetComponent<BlurredBackBufferDeferred>();
            } else {
                m_blurredBackground = BlurredBackBufferDeferred.Create(null, new Camera[] { Camera.main } );
                script = m_blurredBackground.GetComponent<BlurredBackBufferDeferred>();
            }

            script.Parent = gameObject.transform;
            script.Depth = 0;

            script.updateParent();

            GlobalBackground = null;

        }

        protected virtual void Start() {
            // The player is read only for the command-rank check in displayShowMe.
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);

            UnityUtils.convertStrings(MainScreen);
            // The item camera is turned on here and turned off in OnDestroy once display objects
            // exist.
            NGUIUtils.enableItemCamera(false, true);
            NGUIUtils.setClick(MainScreen,  "Button01", new EventDelegate.Callback(this.onClick));
            
            // SubHeader is a localisation key; a null key leaves the label empty.
            string str = SubHeader;
            if (str != null) {
                NGUIUtils.setLabel(MainScreen, "Label Subheader", Localizer.lookup("ui", SubHeader, Localizer.sub("value", m_newLevel.ToString())));
            } else {
                NGUIUtils.setLabel(MainScreen, "Label Subheader", string.Empty);
            }

            m_rotator = new ObjectLocalRotator();
            m_mapping = new Dictionary<GameObject, LevelupItems.ItemController>();
            
            Transform grid = UnityUtils.getTransform(MainScreen, "Grid");
            UIGrid gridComp = grid.GetComponent<UIGrid>();
            m_displayObjects = new List<GameObject>();
            // Index of the next unused grid widget; it advances only for items that get a widget.
            int widgetNum = 0;
            
            foreach(LevelupItems.ItemController item in m_levelUpItems.ItemControllers) {
                Transform child = gridComp.transform.GetChild(widgetNum);
                Transform background = UnityUtils.getTransform(child.gameObject, "Background");
                
                string name = null;
                GameObject display = null;
                
                // A mech item gets a blueprint prefab under the widget background, with the mech
                // model placed inside the blueprint's FXGlow_01 child.
                if(item.MechTemplate != null) {
                    MechTemplate mechTemplate = item.MechTemplate;

                    GameObject blueprint = TemplateCache.getTemplate ( "misc:Prefabs/Components_Blueprint_01" );
                    GameObject blueprintInstance = GameObject.Instantiate(blueprint) as GameObject;
                    blueprintInstance.name = "blueprint";
                    blueprintInstance.transform.parent = background;
                    blueprintInstance.transform.position = Vector3.zero;
                    blueprintInstance.transform.localPosition = new Vector3(0, -100, -200);
                    blueprintInstance.transform.localRotation = Quaternion.Euler(30, -180, 0);
                    blueprintInstance.transform.localScale =  Vector3.one * 200;
                    
                    Transform glow = UnityUtils.getTransform(blueprintInstance, "FXGlow_01");
                    display = units.UnitFactory.createDisplayMech(item.MechTemplate, glow.gameObject, 1);
                    UnityUtils.SetLayer(display, NGUIUtils.LAYER_UI_OBJECT);
                    display.transform.position = Vector3.zero;
                    display.transform.localPosition = new Vector3(-0.2f, 0, 0);
                    display.transform.localRotation = Quaternion.Euler(0, 0, 90);
                    display.transform.localScale =  Vector3.one * 0.3f;

                    settings.MechTemplate.applyLoadout(item.MechTemplate.Loadout, item.MechTemplate, display, null);
                    settings.MechTemplate.updateDisplayObject(item.MechTemplate, display);

                    // The jet effect objects on the display mech are switched off.
                    List<Transform> jetList = new List<Transform>();
                    utils.UnityUtils.getTransforms(display, "Mech_Delta_01_Jet_FX", jetList);
                    foreach (Transform trans in jetList) {
                        trans.gameObject.SetActive(false);
                    }
                    
                    Material shieldMat = MaterialCache.getMaterial("Mechs/MechPurchase/Materials/MechPurchaseShieldFX");
                    utils.UnityUtils.setMaterial(display, shieldMat, "lut");
                    utils.UnityUtils.SetRenderQueue(display, 4500, false);
                    // Timed steps: the blueprint plays Unlock after 1.5 seconds, and the mech
                    // sound and Move animation start after 2.5 seconds.
                    ProcessManager.instance.addCallback(1.5f, playUnlockAnim, blueprintInstance);
                    ProcessManager.instance.addCallback(2.5f, updateMechShader, display);

                    // The blueprint, which holds the mech, is what gets rotated and later cleared.
                    display = blueprintInstance;
                } else {
                    // powerCell items are skipped without using a widget, so the next item takes
                    // the same slot.
                    if (item.ObjectTemplate != null && item.ObjectTemplate.Id == "powerCell") {
                        continue;
                    }
                                
                    bool pristine = false;
                    string text = settings.ObjectTemplate.getTemplateDisplayName(item.ObjectTemplate, ref name, ref pristine);
                    
                    if (text != null) {
                        // Model scale is the template's DisplayScale times the client levelup
                        // scale times the virtual Scale, which is 1 in this class.
                        display = UnityUtils.createDisplayObject(background, text, item.ObjectTemplate.DisplayScale * settings.ClientSettings.LevelupItemScale * this.Scale);
                        UnityUtils.SetLayer(display, NGUIUtils.LAYER_UI_OBJECT);
                        display.transform.position = Vector3.zero;
                        
                        // Component models use the component offset, and weapon components also
                        // take their weapon's texture; other objects use the object offset.
                        if (item.ObjectTemplate is ComponentTemplate) {
                            display.transform.localPosition = settings.ClientSettings.LevelupComponentOffset;

                            ComponentTemplate temp = item.ObjectTemplate as ComponentTemplate;
                            if (temp.Type == "Weapon") {
                                WeaponTemplate wTemplate = WeaponTemplate.Templates[temp.Weapon];
                                wTemplate.setTexture(display);
                            }

                        } else {
                            display.transform.localPosition = settings.ClientSettings.LevelupObjectOffset;
                        }
                        
                        // Only non-component items in pristine mode get the ship and the BuildMenu
                        // animation.
                        if (!item.Component && pristine) {
                            UnityUtils.setMode(display, "Pristine");
                            units.CommandShipModule.addShipToObject(display, item.ObjectTemplate);
                            UnityUtils.playAnimation(display, "BuildMenu", false);
                        }
                    }
                }
                
                m_displayObjects.Add(display);

                // name stays null for mech items, since only the non-mech path fills it.
                NGUIUtils.setLabel(child.gameObject, "Label Name", name);
    
                // Widgets are clickable only above command rank 2. Otherwise the hint label and
                // icon are hidden and the button is disabled.
                if ( this.displayShowMe(player) ) {
                    NGUIUtils.setClick(child.gameObject, new EventDelegate.Callback(this.onItemClick), true);
                } else {
                    Transform label = UnityUtils.getTransform(child.gameObject, "Label");
                    label.gameObject.SetActive(false);
                    label = UnityUtils.getTransform(child.gameObject, "Sprite Icon");
                    label.gameObject.SetActive(false);
                    UIButton button = child.GetComponent<UIButton>();
                    button.isEnabled = false;
                }
                
                m_mapping[child.gameObject] = item;
                widgetNum += 1;
                
                // Items beyond the number of widgets are dropped.
                if (widgetNum >= gridComp.transform.childCount) {
                    break;
                }
            }

            // Spare widgets are removed from the end. Unparenting drops childCount at once, which
            // ends the loop and keeps the widgets out of Reposition, since Destroy only takes
            // effect later in the frame. With 4 widgets and 2 filled, children 3 and then 2 are
            // removed.
            while(gridComp.transform.childCount > widgetNum) {
                Transform last = gridComp.transform.GetChild(gridComp.transform.childCount - 1);
                last.parent = null;
                UnityEngine.Object.Destroy(last.gameObject);
            }
    
            gridComp.Reposition();
            
            // The back key closes the screen the same way as the button.
            m_onBackFurther = ProcessManager.setOnBack(new ProcessManager.Callback(onBackButton));
        }
        
        private void onBackButton(object data) {
            onClick();
        }
        
        /// <summary>
        /// Command rank 3 or more makes the widgets clickable.
        /// </summary>
        protected virtual bool displayShowMe(Player player) {
            return player.CommandRank > 2;
        }
        
        protected virtual float Scale {
            get {
                return 1f;
            }
        }
        
        /// <summary>
        /// Skipped while the application quits. Order: the blur and back handler go first, then the
        /// displays, then the command-rank finished notice, m_onClosed and the close event.
        /// </summary>
        protected virtual void OnDestroy() {
            if (ProcessManager.ApplicationQuitting) {
                return;
            }
            disposeBackground();
            ProcessManager.setOnBack(m_onBackFurther);
            m_onBackFurther = null;
            
            if (m_displayObjects != null) {
                // m_displayObjects is set in Start, so this also guards a screen destroyed before
                // Start ran.
                NGUIUtils.enableItemCamera(false, false);
                UnityUtils.clearObjects(m_displayObjects);
                m_displayObjects = null;
            }

            WorldDispatcher.onCommandRankUpdateFinished();
            if (m_sendClosed) {
                m_onClosed();
            }
            
            if (UI.UIDispatcher.Instance.OnLevelUpScreenClose != null)
                UI.UIDispatcher.Instance.OnLevelUpScreenClose();

            m_levelUpItems = null;
        }
        
        private void Update() {
            m_rotator.update(m_displayObjects);
        }

        /// <summary>
        /// Destroying MainScreen destroys this controller, so OnDestroy does the rest of the
        /// cleanup.
        /// </summary>
        private void onClick() {
            disposeBackground();
            Destroy(MainScreen);
            MainScreen = null;
        }

        private void disposeBackground() {
            if (m_blurredBackground != null) {
                BlurredBackBufferDeferred.Dispose(m_blurredBackground);
                m_blurredBackground = null;
            }
        }  
        
        protected virtual string SubHeader {
            get {
                return "levelup_subheader";
            }
        }

        protected virtual bool ShowMechUnlocks {
            get {
                return true;
            }
        }
        
        private void onItemClick() {
            // The item is read before onClick. The destroy that onClick requests runs later in the
            // frame, so setting m_sendClosed below still keeps OnDestroy from calling m_onClosed.
            LevelupItems.ItemController item = m_mapping[UIEventTrigger.current.gameObject];
            this.onClick();          

            if (item.Loadout) {
                m_sendClosed = false;
                // Loadout items open the mech bay on the loadout type for this level.
                world.ui.mechbay.LoadoutBay.StartingType = BalanceSettings.getLoadoutTypeName(m_newLevel);
                world.ui.mechbay.MechBayController.Create(false, null, null, null, "hangar_home");
            } else if (item.ObjectTemplate is ComponentTemplate) {
                ComponentTemplate componentTemplate = item.ObjectTemplate as ComponentTemplate;
                m_sendClosed = false;
                world.ui.mechbay.MechBayController.Create(false, componentTemplate, null, null, "hangar_home");
            } else {
                // For other objects, the camera pans to the root object and the HUD returns if the
                // clicked template is not its own upgrade root and that root object already exists
                // in the world. Otherwise the build menu opens on the root template.
                string rootId = UpgradeMatrix.getRoot(item.ObjectTemplate.Id);
                if (rootId != item.ObjectTemplate.Id) {
                    GameObject existing = ObjectManager.instance.getObject(rootId, true);
                    if (existing != null) {
                        m_sendClosed = false;
                        LayerManager.Current.removeAll();
                        LayerManager.Current.addLayer(new tutorial.TutorialPanToStructure(existing, null, false));
                        UIDispatcher.Instance.showHud(true);
                        return;
                    }
                }
                m_sendClosed = false;
                WorldInstance.openBuildMenu(settings.ObjectTemplate.Templates[rootId]);
            }
        }

        private void playUnlockAnim(object data) {
            // Unity's null check on the cast also rejects a GameObject destroyed before the timed
            // callback fires, for example when the screen closed early.
            if (data != null && data is GameObject && data as GameObject != null) {
                UnityUtils.playAnimation(data as GameObject, "Unlock", false);
            }
        }

        private void updateMechShader(object data) {
            if (data != null && data is GameObject && data as GameObject != null) {
                AudioManager.Instance.queue("mechUnlocked", 0);
                StateDispatcher.instance.OnSetAnimation(((GameObject)data).GetInstanceID(), MechAnimController.EMode.Move, true, false, -1f);
            }
        }

    }
}
