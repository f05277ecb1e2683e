using System.Collections.Generic;
using settings;

namespace units
{
    /// <summary>
    /// Blink stats from settings: the timings of the three blink phases, the landing radius, the
    /// damage the unit takes on landing and the effects played at the destination and on hit
    /// targets. The LUT index and AOE radius come from the base template.
    /// </summary>
    public class BlinkSpecialAbilityTemplate : SpecialAbilityTemplate
    {
        public float PreTimeout;
        public float BlinkTimeout;
        public float PostTimeout;
        public float Radius;
        public float SelfDamage;
        public string DestFX;
        public string SmallTargetHitFX;
        public string LargeTargetHitFX;

        protected override void init(Dictionary<string, object> specialAbility)
        {
            base.init(specialAbility);

            // Throws if the ability settings have no "Blink" section or it is not a dictionary.
            Dictionary<string, object> dict = (Dictionary<string, object>)specialAbility["Blink"];
            PreTimeout = SettingsReader.getPossibleFloat(dict, "PreTimeout");
            BlinkTimeout = SettingsReader.getPossibleFloat(dict, "BlinkTimeout");
            PostTimeout = SettingsReader.getPossibleFloat(dict, "PostTimeout");
            Radius = SettingsReader.getPossibleFloat(dict, "Radius");
            SelfDamage = SettingsReader.getPossibleFloat(dict, "SelfDamage");
            DestFX = SettingsReader.getPossibleString(dict, "DestFX");
            SmallTargetHitFX = SettingsReader.getPossibleString(dict, "SmallTargetHitFX");
            LargeTargetHitFX = SettingsReader.getPossibleString(dict, "LargeTargetHitFX");
        }
    }
}
