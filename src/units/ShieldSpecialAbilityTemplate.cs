/*
 * Reads a shield ability's HitPoints, DecayDelay and Decay from its settings after the base
 * template init; Shield.execute adds them to per-mech bonuses.
 */
using System.Collections.Generic;
using settings;

namespace units
{
    public class ShieldSpecialAbilityTemplate : SpecialAbilityTemplate
    {
        public float HitPoints;
        public float DecayDelay;
        public float Decay;

        protected override void init(Dictionary<string, object> specialAbility)
        {
            base.init(specialAbility);

            // The settings must hold a "Shield" dictionary, or the lookup or cast throws.
            Dictionary<string, object> dict = (Dictionary<string, object>)specialAbility["Shield"];
            HitPoints = SettingsReader.getPossibleFloat(dict, "HitPoints");
            DecayDelay = SettingsReader.getPossibleFloat(dict, "DecayDelay");
            Decay = SettingsReader.getPossibleFloat(dict, "Decay");
        }
    }
}
