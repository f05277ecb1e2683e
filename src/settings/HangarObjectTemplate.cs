/*
 * Object template that reads its rig slot count from the config's "Hangar" sub-dictionary; the
 * indexer throws when that key is missing.
 */
using System.Collections.Generic;

namespace settings
{
    public class HangarObjectTemplate : ObjectTemplate
    {
        public int RigSlots = 0;

        public HangarObjectTemplate(Dictionary<string, object> config) :
            base()
        {
            Dictionary<string, object> dd = (Dictionary<string, object>)config["Hangar"];
            RigSlots = getPossibleInt(dd, "RigSlots");
        }
    }
}
