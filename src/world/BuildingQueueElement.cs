/*
 * Queue entry for a power that is currently being built, showing a progress slider and countdown
 * and letting the player cancel the build or pay to finish it at once. init wires the "Progress"
 * card and fills it immediately, and update then refreshes it from the home player's PowersData
 * for the same id. Skipping runs as a chain: onSkip checks affordability, a spend popup asks for
 * confirmation, and onSkipQuery spends and raises OnPowerSkipped. Cancelling shows a yes/no popup
 * whose Yes answer raises OnPowerCancelled.
 */
using Engine;
using settings;
using UI;
using UnityEngine;
using utils;
using world.ui;
using world.ui.mechbay;

namespace world
{
    public class BuildingQueueElement : QueueElement
    {
        private Transform m_card;
        private UISlider m_slider;
        /// <summary>
        /// Build id used to query remaining time and to identify this build to the dispatcher
        /// events.
        /// </summary>
        private int m_id;

        public BuildingQueueElement( Transform parent, PowerTemplate template, int id ) : base( parent, template )
        {
            m_id = id;
        }

        public override void init( Transform parent )
        {
            base.init( parent );

            // The card and slider must exist before update runs, so this lookup comes before the
            // update(0) call below.
            m_card = UnityUtils.getTransform( Parent.gameObject, "Progress" );

            NGUIUtils.setClick( m_card.gameObject, "Button Cancel", onRemove );
            // A click anywhere on the card starts the skip flow, while the cancel button has its
            // own handler.
            NGUIUtils.setClick( m_card.gameObject, onSkip );

            m_slider = m_card.GetComponentInChildren<UISlider>();
            m_slider.value = 0;
            // Fills the slider and time label right away instead of waiting for the first frame
            // update.
            update( 0 );
        }

        protected override bool Progress
        {
            get { return true; }
        }

        public override int Id
        {
            get { return m_id; }
        }

        protected override string Icon
        {
            get { return Template.Icon; }
        }

        /// <summary>
        /// Returns true as soon as the skip flow starts, whether or not the player later confirms
        /// or can pay.
        /// </summary>
        public override bool skip()
        {
            onSkip();
            return true;
        }

        public override int[] skipCost()
        {
            return getSkipCost();
        }

        public override void update( float time )
        {
            base.update( time );

            var player = Player.getPlayer( UserSerialization.ELocation.Home );
            var progress = 0.0f;
            // getRemainingTime returns the time left and writes the build fraction into progress
            // through the ref argument.
            var remaining = player.PowersData.getRemainingTime( m_id, ref progress );

            // The slider shows the complement of the reported fraction: if progress comes back as
            // 0.25, the bar reads 0.75.
            m_slider.value = 1.0f - progress;

            NGUIUtils.setLabel( m_card.gameObject, "Label", TimeUtils.format( remaining ) );
        }

        private void onRemove()
        {
            var query = new PopupLayer( cancelString( m_id ), PopupLayer.EType.YesNo, onRemoveQuery );
            query.Model = "Resources/Prefabs/Credits_01";
            query.Header = Localizer.lookup( "ui", "support_cancelHeader" );
            query.AdditionalCameras.Add( NGUIUtils.UiCam );
            LayerManager.Current.addLayer( query );
        }

        private void onSkip()
        {
            var player = Player.getPlayer( UserSerialization.ELocation.Home );
            // The cost is worked out from the time remaining right now, so it shrinks while the
            // build runs.
            var cost = getSkipCost();

            if( player.canBuy( cost ) == Player.EBuyResult.Success )
            {
                // The popup gets getSkipCost as a delegate rather than a fixed array, so it can
                // ask for the current price itself.
                var query = new SpendInfluenceQueryPopupLayer( "notices:supportpower_skipQuery", PopupLayer.EType.YesNo, onSkipQuery, null, getSkipCost );
                query.AdditionalCameras.Add( NGUIUtils.UiCam );
                LayerManager.Current.addLayer( query );
            }
            else
            {
                // If the player can't afford the skip, they are sent to the resource purchase
                // screen instead.
                PurchaseResourcesController.Create( cost,
                    Localizer.lookup( "notices", "generic_notEnoughInfluence" ) );
            }

        }

        private int[] getSkipCost()
        {
            var player = Player.getPlayer( UserSerialization.ELocation.Home );
            // Remaining time is cut to whole units before pricing: 125.7 becomes 125.
            var remaining = player.PowersData.getRemainingTime( m_id );
            var cost = CostUtils.createCosts( Settings.powerBribeCost( (int)remaining ) );

            return cost;
        }

        private void onRemoveQuery( PopupLayer.EResult result, object data )
        {
            if( result == PopupLayer.EResult.Yes )
            {
                UIDispatcher.Instance.OnPowerCancelled( m_id );
            }
        }

        private void onSkipQuery( PopupLayer.EResult result, object data )
        {
            if( result == PopupLayer.EResult.Yes )
            {
                var player = Player.getPlayer( UserSerialization.ELocation.Home );
                // The cost is computed again after confirmation because time has passed since the
                // popup opened; OnPowerSkipped is raised only if the spend succeeds.
                var cost = getSkipCost();

                if( player.spend( cost, Player.EUpdateResourcesContext.SpeedupPowerBuild ) == Player.EBuyResult.Success )
                {
                    UIDispatcher.Instance.OnPowerSkipped( m_id );
                }
            }
            
        }

        private void onInfluencePurchased( bool success, object data )
        {
            if( success )
            {
                onSkip();
            }
        }

    }
}
