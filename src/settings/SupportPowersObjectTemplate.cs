/*
 * Reads QueueSize from the config's "SupportPowers" dictionary. The indexer throws if that key is
 * missing.
 */
using UnityEngine;

namespace settings
{
    public class SupportPowersObjectTemplate : ObjectTemplate
    {
        public int QueueSize;

        public SupportPowersObjectTemplate(System.Collections.Generic.Dictionary<string, object> config) : base() 
        {
            var settings = (System.Collections.Generic.Dictionary<string, object>)config["SupportPowers"];
            QueueSize = getPossibleInt(settings, "QueueSize");
        }
    }
}
