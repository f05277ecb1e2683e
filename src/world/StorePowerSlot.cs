/*
 * A store slot in the support powers menu that shows one power template: its name, cost, build
 * time, lock state, upgrade availability and a 3D preview model. The owning
 * SupportPowersController creates the slot, and init fills a prefab slot from the template.
 * refresh swaps in a new template and runs init again, update spins the preview, and dispose must
 * be called to unsubscribe from the player UI event. Clicks go three ways: research still pending
 * starts a bribe, a command-rank lock opens a show-me popup, and otherwise the controller is told
 * the slot was selected. m_bribeTemplate records which template the shared bribe cost and
 * completion callbacks act on.
 */
using UI;
using Engine;
using settings;
using units;
using UnityEngine;
using utils;
using world.ui;
using world.ui.mechbay;

namespace world
{
    public class StorePowerSlot
    {
        protected PowerTemplate m_template;
        protected UILabel m_costLabel;
        /// <summary>
        /// Template that the pending bribe targets, either this slot's template or its next
        /// upgrade; set just before RepairUtils.bribeUpgrades is called.
        /// </summary>
        protected PowerTemplate m_bribeTemplate;
        protected SupportPowersController m_controller;
        protected GameObject m_displayObject;
        private GameObject m_slot;
        /// <summary>
        /// Lock state the current display object was built with, so createDisplayObject can tell
        /// whether it must rebuild.
        /// </summary>
        private bool m_locked;
        private int m_layer;
        /// <summary>
        /// Cleared for speed boost previews, which keep a fixed pose; nothing in this class sets it
        /// back to true.
        /// </summary>
        private bool m_rotate = true;

        public StorePowerSlot( PowerTemplate template, SupportPowersController controller, int layer = -1 )
        {
            m_template = template;
            m_controller = controller;
            m_locked = false;
            // Passing -1 means the default UI object layer.
            m_layer = layer != -1 ? layer : NGUIUtils.LAYER_UI_OBJECT;
            // This subscription stays active until dispose runs; until then every player UI update
            // rewrites the cost label and upgrade icons.
            UIDispatcher.Instance.OnUpdatePlayerUI += onUpdatePlayerUI;
        }

        /// <summary>
        /// Blanks a slot that has no power: it hides the slot object, clears the header text and
        /// turns off the child widgets.
        /// </summary>
        public void inactive( Transform item )
        {
            item.gameObject.SetActive( false );
            NGUIUtils.setLabel( item.gameObject, "Label Header", string.Empty );
            setActive( item, false );
        }

        protected virtual void setActive( Transform item, bool val )
        {
            var itemXfrm = UnityUtils.getTransform( item.gameObject, "Info Button" );
            itemXfrm.gameObject.SetActive( val );

            itemXfrm = UnityUtils.getTransform( item.gameObject, "Upgrade Button" );
            itemXfrm.gameObject.SetActive( val );

            itemXfrm = UnityUtils.getTransform( item.gameObject, "Buttons" );
            itemXfrm.gameObject.SetActive( val );

            itemXfrm = UnityUtils.getTransform( item.gameObject, "Timer" );
            itemXfrm.gameObject.SetActive( val );

            itemXfrm = UnityUtils.getTransform( item.gameObject, "Sprite Icon" );
            itemXfrm.gameObject.SetActive( val );

            // The subheader is only ever hidden here; init decides whether to show it, because it
            // carries the locked message.
            if( !val )
            {
                itemXfrm = UnityUtils.getTransform( item.gameObject, "Label Subheader" );
                itemXfrm.gameObject.SetActive( val );
            }
        }

        public PowerTemplate Template
        {
            get { return m_template; }
        }

        /// <summary>
        /// Order matters: m_slot and m_costLabel are set before updateCost and updateUpgradeButton,
        /// which read them. Lock state drives the subheader, icon, timer, both buttons and the
        /// preview shader.
        /// </summary>
        public void init( GameObject slot, float displayObjectDelay )
        {
            m_slot = slot;

            var item = slot.transform;
            var obj = item.gameObject;

            NGUIUtils.setLabel( slot, "Label Header", m_template.Name );
            setActive( item, true );
            NGUIUtils.setClick( obj, onClicked );

            item = UnityUtils.getTransform( slot, "1 Resource" );
            m_costLabel = item.GetComponentInChildren<UILabel>();
            // updateCost returns the index of the resource the power is priced in, and that index
            // picks the button's resource icon.
            int costIndex = updateCost ();
            
            UnityUtils.setButtonResourceIcon( item.gameObject, costIndex );

            item = UnityUtils.getTransform( slot, "Locked" );
            item.gameObject.SetActive( false );

            var xfrm = UnityUtils.getTransform( slot, "Timer" );
            NGUIUtils.setLabel( xfrm.gameObject, "Label", TimeUtils.format( m_template.BuildTime ) );

            NGUIUtils.setClick( slot, "Info Button", onInfoClicked );
            NGUIUtils.setClick( slot, "Upgrade Button", onUpgradeClicked );

            bool locked = false;
            var spriteObject = UnityUtils.getTransform( slot, "Sprite Icon" );

            // Locked slots replace the icon and timer with a message giving the required command
            // rank.
            if( isLocked() )
            {
                item = UnityUtils.getTransform( slot, "Label Subheader" );
                item.gameObject.SetActive( true );

                NGUIUtils.setLabel( slot, "Label Subheader", Localizer.lookup( "ui", "objectUpgrade_requiredCommandRank", Localizer.sub("value", m_template.RequiredCommandRank.ToString()) ) );
                spriteObject.gameObject.SetActive( false );
                xfrm.gameObject.SetActive( false );
                locked = true;
            }
            else
            {
                spriteObject.gameObject.SetActive( true );
                xfrm.gameObject.SetActive( true );

                item = UnityUtils.getTransform( slot, "Label Subheader" );
                item.gameObject.SetActive( false );

                UISprite sprite = spriteObject.GetComponent<UISprite>();
                sprite.spriteName = m_template.Icon;
            }

            var nextUpgrade = UpgradeMatrix.getNext( m_template.Id );
            // The upgrade button is disabled when the slot is locked or when getNext returns the
            // same id, which marks the last tier.
            if( locked || nextUpgrade == m_template.Id )
            {
                xfrm = UnityUtils.getTransform( slot, "Upgrade Button" );
                UIButton upgradeButton = xfrm.GetComponent<UIButton>();
                upgradeButton.isEnabled = false;
            }
            else
            {
                UnityUtils.getTransform( slot, "Upgrade Button" ).GetComponent<UIButton>().isEnabled = true;
            }

            if( locked )
            {
                Transform infoButton = UnityUtils.getTransform( slot, "Info Button" );
                UIButton info = infoButton.GetComponent<UIButton>();
                info.isEnabled = false;
            }
            else
            {
                UnityUtils.getTransform( slot, "Info Button" ).GetComponent<UIButton>().isEnabled = true;
            }

            createDisplayObject( locked );

            updateUpgradeButton();
        }

        /// <summary>
        /// Unsubscribes from OnUpdatePlayerUI and drops references; the slot must not be used after
        /// this.
        /// </summary>
        public virtual void dispose()
        {
            UIDispatcher.Instance.OnUpdatePlayerUI -= onUpdatePlayerUI;
            
            m_costLabel = null;
            m_template = null;
            m_controller = null;
            m_displayObject = null;
        }

        /// <summary>
        /// Hides every child widget first so that init can re-enable only what the new template
        /// needs.
        /// </summary>
        public void refresh( PowerTemplate template )
        {
            m_template = template;

            setActive( m_slot.transform, false );
            init( m_slot, 0.1f );
        }

        /// <summary>
        /// Spins the preview around the Y axis by time times the configured speed; with time 0.5
        /// and a speed of 60 that is 30 degrees per call. init must have run first so that
        /// m_displayObject exists.
        /// </summary>
        public void update( float time )
        {
            if( m_rotate )
            {
                var x = time * Settings.BuildMenu_DisplayRotateSpeed;
                var rot = Quaternion.Euler(0.0f, x, 0.0f);
                m_displayObject.transform.rotation *= rot;
            }
        }

        /// <summary>
        /// Locked only if both hold: the rank is too low and the player owns none of this template.
        /// With rank 3, required rank 5 and an inventory count of 0 it is locked; with a count of 1
        /// it is not.
        /// </summary>
        protected bool isLocked()
        {
            var player = Player.getPlayer( UserSerialization.ELocation.Home );
            
            if( player.CommandRank < m_template.RequiredCommandRank )    // not high enough command rank
            {
                //player does not have corresponding structure
                int sCount = player.inventoryCount( m_template.Id );
                if( sCount == 0 )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes the price into m_costLabel (white if affordable, the invalid colour if not) and
        /// returns the resource index. It assumes one non-zero entry in the cost array decides both
        /// type and amount.
        /// </summary>
        protected virtual int updateCost()
        {
            var cost = m_template.PowerCost();
            var player = Player.getPlayer( UserSerialization.ELocation.Home );
            var haveResource = player.canBuy( cost ) == Player.EBuyResult.Success;
            var typeIndex = CostUtils.nonZeroIndex( cost );
            var value = CostUtils.nonZeroCost( cost );

            m_costLabel.text = TextUtils.getResourceString( typeIndex, value );
            m_costLabel.color = haveResource ? Color.white : TextUtils.INVALID_COLOR;

            return typeIndex;
        }

        /// <summary>
        /// Pending research takes priority over the rank lock. RetryCallback is set to this method
        /// so the bribe flow can run the click again.
        /// </summary>
        protected virtual void onClicked()
        {
            var player = Player.getPlayer( UserSerialization.ELocation.Home );

            var remaining = player.Research.getRemainingUpgradeTime( m_template );
            if( remaining > 0 )
            {
                m_bribeTemplate = m_template;
                RepairUtils.RetryCallback = onClicked;
                RepairUtils.bribeUpgrades( null, "notices:tierscreen_bypassPowerUpgradeQuery", getBypassBribeCost, bypassBribeComplete, m_controller.gameObject );
            }
            else if( isLocked() )
            {
                var layer = GenericPopupLayer.createShowMePopup(Localizer.lookup("notices","buildmenu_noCommandRank"), onNoCommandRank, null);
                layer.Header = Localizer.lookup("notices","buildmenu_noCommandRankHeader");
                layer.Icon = "ic_CommandRank";
                layer.Target = m_controller.gameObject;
                layer.AdditionalCameras.Add(NGUIUtils.UiCam);
                LayerManager.Current.addLayer(layer);
            }
            else
            {
                m_controller.storeSlotSelected( this );
            }
        }

        private void createDisplayObject( bool locked )
        {
            // An existing model is reused unless the lock state changed, which lets refresh keep
            // the preview when only the text changes.
            if( m_displayObject != null && m_locked == locked )
            {
                return;
            }

            if( m_displayObject != null )
            {
                GameObject.Destroy( m_displayObject );
                m_displayObject = null;
            }

            // Widescreen previews are shrunk: a DisplayScale of 2 gives 1.5 on the generic path.
            var scale = ClientSettings.isWideScreen() ? 0.75f : 1.0f;

            // Speed boost powers build their own preview through the template, with a fixed pose
            // and no spinning.
            if( m_template.SpeedBoost != null )
            {
                m_displayObject = m_template.createDisplayObject( m_slot.transform, scale, m_layer );
                UnityUtils.SetLayer( m_displayObject, m_layer );

                m_displayObject.transform.position = Vector3.zero;
                m_displayObject.transform.localPosition = new Vector3( 0, -30, -50 );
                m_displayObject.transform.localRotation = Quaternion.Euler( 20, -130, 20 );

                m_rotate = false;
            }
            else
            {
                m_displayObject = UnityUtils.createDisplayObject( m_slot.transform, m_template.Template, m_template.DisplayScale * scale );
                UnityUtils.SetLayer( m_displayObject, m_layer );

                m_displayObject.transform.position = Vector3.zero;
                m_displayObject.transform.localPosition = new Vector3( 0, 0, -50 );

                if( m_template.DecoyRig != null )
                {
                    m_displayObject.AddComponent<DecoyRigFXController>();
                }

                // The shop effect for the magnetic rift is attached only to unlocked previews.
                if( m_template.MagneticRift != null && locked == false )
                {
                    var template = TemplateCache.getTemplate( "powers01:MagneticRiftFXShop" );
                    var go = (GameObject)GameObject.Instantiate( template );
                    go.transform.parent = m_displayObject.transform;
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localRotation = Quaternion.identity;
                    go.transform.localScale = Vector3.one;
                }

                UnityUtils.playAnimation( m_displayObject, "BuildMenu", false );
            }

            if( locked )
            {
                UnityUtils.setLockedShader( m_displayObject, true );
            }

            // Recorded last so the next call compares against the state that was actually built.
            m_locked = locked;
        }

        private void onInfoClicked()
        {
            var layer = new ObjectTemplateInfoLayer( m_template, false, null, NGUIUtils.LAYER_FOREGROUND, m_controller.gameObject );
            layer.AdditionalCameras.Add( NGUIUtils.UiCam );
            layer.AdditionalCameras.Add( NGUIUtils.ItemCamera().camera );
            LayerManager.Current.addLayer( layer );
        }

        /// <summary>
        /// Works on the next tier rather than the current one. If that tier's research is still
        /// running, the bribe flow starts; otherwise the unlock screen opens.
        /// </summary>
        protected virtual void onUpgradeClicked()
        {
            var nextTemplateId = UpgradeMatrix.getNext( m_template.Id );
            var nextTemplate = PowerTemplate.PowerTemplates[ nextTemplateId ];

            var player = Player.getPlayer( UserSerialization.ELocation.Home );

            var remaining = player.Research.getRemainingUpgradeTime( nextTemplate );
            if( remaining > 0 )
            {
                m_bribeTemplate = nextTemplate;
                RepairUtils.RetryCallback = onUpgradeClicked;
                RepairUtils.bribeUpgrades( null, "notices:tierscreen_bypassPowerUpgradeQuery", getBypassBribeCost, bypassBribeComplete, m_controller.gameObject  );
            }
            else
            {
                openController(nextTemplate);
            }
        }

        private void openController( PowerTemplate power )
        {
            var home = Player.getPlayer( UserSerialization.ELocation.Home );

            var layer = NGUIUtils.Create( "UI/Game/InfoVertical" );
            layer.layer = NGUIUtils.LAYER_FOREGROUND;

            var controller = layer.AddComponent<PowerUnlockController>();
            controller.Template = power;
            controller.Screen = layer;
            controller.ScreenTarget = m_controller.gameObject;
            controller.OnUnlock = onUnlock;
            controller.OnUnlockClose = onUnlockClose;
            controller.Owned = false;
            // Marks the next tier as available only when the home player's rank meets its
            // requirement.
            controller.Available = home.CommandRank >= power.RequiredCommandRank;
            controller.HaveStructure = true;
            controller.SlotAvailable = true;
        }

        /// <summary>
        /// Empty hook for subclasses to respond to the unlock screen's result.
        /// </summary>
        protected virtual void onUnlock( bool success )
        {
        }

        protected virtual void onUnlockClose()
        {
        }

        private void onUpdatePlayerUI()
        {
            updateCost();
            updateUpgradeButton();
        }

        /// <summary>
        /// Exactly one of the two icons is active: "On" when the player can afford the next tier,
        /// "Off" otherwise. For a last-tier power, getNext returns this template's own id, so that
        /// tier is checked.
        /// </summary>
        private void updateUpgradeButton()
        {
            var icons = new[]
            {
                UnityUtils.getTransform( m_slot, "Sprite Icon Off" ),
                UnityUtils.getTransform( m_slot, "Sprite Icon On" )
            };

            var next = UpgradeMatrix.getNext( m_template.Id );

            var player = Player.getPlayer( UserSerialization.ELocation.Home );
            var haveResources = player.canUpgrade( PowerTemplate.PowerTemplates[ next ] ) == Player.EBuyResult.Success;
            icons[ 0 ].gameObject.SetActive( !haveResources );
            icons[ 1 ].gameObject.SetActive( haveResources );
        }

        /// <summary>
        /// Prices the bribe from the whole units of research time left on m_bribeTemplate.
        /// </summary>
        protected int[] getBypassBribeCost()
        {
            var player = Player.getPlayer( UserSerialization.ELocation.Home );
            var remaining = player.Research.getRemainingUpgradeTime( m_bribeTemplate );
            var cost = Settings.mechUpgradeBribeCosts( (int)remaining );
            return CostUtils.createCosts( cost );
        }

        protected void bypassBribeComplete( bool success )
        {
            if( success )
            {
                var player = Player.getPlayer( UserSerialization.ELocation.Home );
                // OnPowerUnlocked is raised only if completeUpgrade succeeds and the event has
                // subscribers.
                if( player.Research.completeUpgrade( m_bribeTemplate, true ) )
                {
                    if( UIDispatcher.Instance.OnPowerUnlocked != null )
                    {
                        UIDispatcher.Instance.OnPowerUnlocked();
                    }
                }
            }
        }

        private void onNoCommandRank( PopupLayer.EResult result, object data )
        {
            if( result == PopupLayer.EResult.Yes)
            {
                m_controller.closeToUpgradeCommandRankScreen();
            }
        }
    }
}
