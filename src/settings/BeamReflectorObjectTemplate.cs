/*
 * Reads a reflector's Percent from the Reflector section of an object's config; if that section is
 * missing, the lookup throws.
 */
using System.Collections.Generic;

namespace settings
{
    public class BeamReflectorObjectTemplate : ObjectTemplate
    {
        public float Percent;

        public BeamReflectorObjectTemplate(Dictionary<string, object> config)
        {
            Dictionary<string, object> reflector = (Dictionary<string, object>)config["Reflector"];
            Percent = getPossibleFloat(reflector, "Percent");
        }
    }
}
