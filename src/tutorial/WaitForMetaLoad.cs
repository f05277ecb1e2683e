/*
 * Tutorial step that waits for the meta scene to finish loading. When it loads, the step disables
 * the meta camera and swaps the layer stack for a single inactive meta map layer. The step then
 * reports done on its next update.
 */
using System;
using System.Collections.Generic;
using Engine;
using world;
using world.tutorial;
using UI;
using metaMap;

namespace tutorial
{
    public class WaitForMetaLoad : Action
    {
        bool m_done;

        public WaitForMetaLoad(Dictionary<string, object> data) : base(data)
        {
        }

        public override void init()
        {
            base.init();
            m_done = false;
            UIDispatcher.Instance.OnMetaSceneLoaded += onSceneLoaded;
        }

        public override void deinit()
        {
            UIDispatcher.Instance.OnMetaSceneLoaded -= onSceneLoaded;
            base.deinit();
        }

        public override bool update(float time)
        {
            base.update(time);
            return m_done;
        }

        void onSceneLoaded()
        {
            m_done = true;

            MetaCamera.Instance.enable(false);
            // All layers are removed before the inactive map layer is added, so that layer
            // replaces whatever layers were active.
            LayerManager.Current.removeAll();
            LayerManager.Current.addLayer(new MetaMapInactive());
        }
    }
}
