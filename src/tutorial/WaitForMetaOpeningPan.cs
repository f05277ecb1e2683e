/*
 * Tutorial step that waits for the meta dispatcher to report that its pan has completed. init
 * clears the flag and subscribes, the handler sets the flag, and deinit unsubscribes.
 */
using System;
using System.Collections.Generic;
using meta;
using metaMap;
using Engine;
using world;
using world.tutorial;

namespace tutorial
{
    public class WaitForMetaOpeningPan : Action
    {
        bool m_done;

        public WaitForMetaOpeningPan(Dictionary<string, object> data) : base(data)
        {
        }

        public override void init()
        {
            base.init();
            m_done = false;
            MetaDispatcher.OnPanComplete += new MetaDispatcher.onEvent(this.onPanComplete);
        }

        public override void deinit()
        {
            MetaDispatcher.OnPanComplete -= new MetaDispatcher.onEvent(this.onPanComplete);
            base.deinit();
        }

        public override bool update(float time)
        {
            // The step returns the flag directly, so it ends on the first update after the
            // pan-complete event.
            return m_done;
        }

        private void onPanComplete()
        {
            this.m_done = true;
        }
    }
}
