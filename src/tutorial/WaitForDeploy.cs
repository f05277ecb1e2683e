/*
 * Tutorial step that waits for the tutorial manager's deploy event. init clears the flag and
 * subscribes, the handler sets the flag, and update reports the step as finished from then on.
 */
using System;
using System.Collections.Generic;
using world;
using world.tutorial;

namespace tutorial
{
    public class WaitForDeploy : Action
    {
        bool m_done;

        public WaitForDeploy(Dictionary<string, object> data) : base(data)
        {
        }

        public override void init()
        {
            base.init();
            m_done = false;
            // The flag is cleared before subscribing so that a finish from an earlier run of this
            // step cannot carry over.
            TutorialManager.OnDeploy += new TutorialManager.OnEvent(this.onDeploy);
        }

        public override void deinit()
        {
            // A new delegate still removes the handler, because delegates for the same method on
            // the same instance compare equal.
            TutorialManager.OnDeploy -= new TutorialManager.OnEvent(this.onDeploy);
            base.deinit();
        }

        public override bool update(float time)
        {
            base.update(time);
            return m_done;
        }

        private void onDeploy(object data)
        {
            this.m_done = true;
        }
    }
}
