/*
 * Tutorial action that shows an objective through ShowObjective and finishes when its completion
 * callback fires, holding TutorialManager.MIN_TARGETS at 4 while active.
 */
using System;
using System.Collections.Generic;
using world.tutorial;

namespace tutorial
{
    public class WallObjective : Action
    {
        private bool m_done;

	    public WallObjective(Dictionary<string, object> data) : base(data)
	    {
	    }

        public override void init()
        {
            base.init();

            m_done = false;

            TutorialManager.MIN_TARGETS = 4;
            ShowObjective.Create(onComplete);
        }

        public override void deinit()
        {
            // Sets -1 on exit, whatever value MIN_TARGETS held before init.
            TutorialManager.MIN_TARGETS = -1;
            base.deinit();
        }

        private void onComplete()
        {
            m_done = true;
        }

        public override bool update(float time)
        {
            base.update(time);
            return m_done;
        }
    }
}
