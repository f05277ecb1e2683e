/*
 * Tutorial step that waits for the level-up screen to close. init clears the flag and subscribes
 * to the UI dispatcher's close callback, the callback sets the flag, and update then returns true,
 * which ends the step.
 */
using System;
using System.Collections.Generic;
using world;
using world.tutorial;
using UI;

namespace tutorial
{
    public class WaitForLevelUpScreenClose : Action
    {
        bool m_done;

        public WaitForLevelUpScreenClose(Dictionary<string, object> data) : base(data)
        {
        }

        public override void init()
        {
            base.init();
            m_done = false;
            UIDispatcher.Instance.OnLevelUpScreenClose += new UIDispatcher.onCallback(this.onLevelUpScreenClose);
        }

        public override void deinit()
        {
            UIDispatcher.Instance.OnLevelUpScreenClose -= new UIDispatcher.onCallback(this.onLevelUpScreenClose);
            base.deinit();
        }

        public override bool update(float time)
        {
            base.update(time);
            // This stays false on every update until the close callback has fired, and only the
            // next init clears it again.
            return m_done;
        }

        private void onLevelUpScreenClose()
        {
            this.m_done = true;
        }
    }
}
