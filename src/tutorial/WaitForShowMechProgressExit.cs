/*
 * Tutorial action that finishes on the first update after UIDispatcher reports the mech progress
 * screen closing, listening only between init and deinit.
 */
using System;
using System.Collections.Generic;
using combat;
using UI;
using world;

namespace tutorial
{
    public class WaitForShowMechProgressExit : Action
    {
        private bool m_done;

        public WaitForShowMechProgressExit(Dictionary<string, object> data) : base(data)
        {
        }

         public override void init()
        {
            base.init();

            // Reset so a true value from an earlier run does not carry into this one.
            m_done = false;
            UIDispatcher.Instance.OnMechProgressExit += onMechProgressExit;
        }

        public override void deinit()
        {
            UIDispatcher.Instance.OnMechProgressExit -= onMechProgressExit;

            base.deinit();
        }

        public override bool update(float time)
        {
            base.update(time);
            
            return m_done;
        }

        private void onMechProgressExit()
        {
            m_done = true;
        }
    }
}
