/*
 * Queue entry for a power waiting its turn to build. It offers a cancel button whose confirmed
 * popup raises OnPowerCancelled, and it reports itself as Waiting to the base QueueElement.
 */
using UI;
using Engine;
using settings;
using UnityEngine;
using utils;

namespace world
{
    public class WaitingQueueElement : QueueElement
    {
        private int m_id;

        public WaitingQueueElement( Transform parent, PowerTemplate template, int id ) : base( parent, template )
        {
            m_id = id;
        }

        public override void init( Transform parent )
        {
            base.init( parent );

            // Only the cancel button is wired; unlike a building entry, there is no skip click.
            NGUIUtils.setClick( Parent.gameObject, "Button Cancel", onRemove );
        }

        protected override string Icon
        {
            get { return Template.Icon; }
        }

        public override int Id
        {
            get { return m_id; }
        }

        protected override bool Waiting
        {
            get { return true; }
        }

        private void onRemove()
        {
            var query = new PopupLayer( cancelString( m_id ), PopupLayer.EType.YesNo, onRemoveQuery );
            query.Model = "Resources/Prefabs/Credits_01";
            query.Header = Localizer.lookup( "ui", "support_cancelHeader" );
            query.AdditionalCameras.Add( NGUIUtils.UiCam );
            LayerManager.Current.addLayer( query );
        }

        private void onRemoveQuery( PopupLayer.EResult result, object data )
        {
            if( result == PopupLayer.EResult.Yes )
            {
                UIDispatcher.Instance.OnPowerCancelled( m_id );
            }
        }

        /// <summary>
        /// Building has not started, so the price uses the template's full BuildTime instead of a
        /// remaining time.
        /// </summary>
        public override int[] skipCost()
        {
            var ret = CostUtils.createCosts( Settings.powerBribeCost( Template.BuildTime ) );

            return ret;
        }
    }
}
