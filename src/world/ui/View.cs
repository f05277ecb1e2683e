/*
 * Profile variant with no leave button. Its visible invalid button is labeled with the alliance's
 * join string, and clicking it shows a banner built from the notices texts keyed with 207.
 */
using System.Collections.Generic;
using UnityEngine;
using utils;
using world.alliance;

namespace world.ui
{
    public class View : Profile
    {
        public View(Transform parent, Alliance alliance, AllianceScreenController controller)
            : base(parent, alliance, controller)
        {
        }

        public override void initScreen()
        {
            // Because initScreen is overridden, the relabel and click handler are applied again
            // whenever the base rebuilds through onAllianceChanged.
            base.initScreen();
			Transform t = m_screen.getTransform("Button Invalid");
			t.gameObject.setLabel("Label", m_alliance.getJoinString());
			NGUIUtils.setClick(t.gameObject, onJoin, true);
        }

        void onJoin()
        {
            Engine.BannerLayer banner = new Engine.BannerLayer(Localizer.lookup("notices", $"alliance_error_desc_{207}", null), null, null);
            banner.Header = Localizer.lookup("notices", $"alliance_error_header_{207}", null);
            banner.AdditionalCameras = new List<Camera> { NGUIUtils.UiCam } ;
            Engine.LayerManager.Current.addLayer(banner);
        }

        protected override bool HasLeaveButton { get { return false; } }
        protected override bool HasJoinButton { get { return false; } }
        protected override bool HasInvalidButton { get { return true; } }
    }
}
