/*
 * Levelup screen for command-rank gains: Start runs the base setup and then swaps in the rank-up
 * header, and the null SubHeader makes the base Start blank the subheader label.
 */
using Engine;
using settings;
using units;
using UnityEngine;
using utils;

namespace world.ui
{
    public class CommandRankLevelupController : LevelupController
    {
        protected override void Start() {
            base.Start();
            
            NGUIUtils.setLabel(MainScreen, "Label Header", Localizer.lookup("ui", "rankup_header", null));
        }

        protected override string SubHeader {
            get {
                return null;
            }
        }

        protected override bool ShowMechUnlocks {
            get {
                return false;
            }
        }

    }
}
