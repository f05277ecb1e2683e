/*
 * Tutorial action that finishes once something sets the static ScanComplete flag.
 */
using System;
using System.Collections.Generic;

namespace tutorial
{
    public class WaitForScanComplete : Action
    {
        public static bool ScanComplete = false;
        public WaitForScanComplete(Dictionary<string, object> data)
            : base(data)
        {
        }
        public override bool update(float time)
        {
            base.update(time);
            // Clears the flag as it is consumed, so the next wait needs a new scan.
            if (ScanComplete)
            {
                ScanComplete = false;
                return true;
            }
            return false;
        }       
    }
}
