using Engine;
using settings;
using UnityEngine;
using utils;
using world;
using world.alliance;

namespace UI
{
    /// <summary>
    /// The alliance button of the home base's HUD. Until the player reaches the command rank that
    /// unlocks alliances it shows a lock, and a click only says so; after that it shows the
    /// badge of the player's alliance, or the plain button while the player has none.
    /// </summary>
    public static class PlayerInfoUI
    {
        private const string BUTTON = "Button Alliance";

        public static void updateAllianceButtons()
        {
            GameObject hud = NGUIUtils.HUD;
            if (hud == null)
            {
                return;
            }
            Transform button = UnityUtils.getTransform(hud, BUTTON);
            if (button == null)
            {
                return;
            }

            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            bool unlocked = player.CommandRank >= Settings.AllianceUnlockCR;
            Transform locked = UnityUtils.getTransform(button.gameObject, "Sprite Locked");
            if (locked != null)
            {
                locked.gameObject.SetActive(!unlocked);
            }

            Alliance alliance = Alliance.PlayerAlliance;
            bool hasBadge = unlocked && alliance != null && !string.IsNullOrEmpty(player.Alliance);
            AllianceBadge.showBadge(button, hasBadge);
            if (hasBadge)
            {
                Transform insignia = UnityUtils.getTransform(button.gameObject, "Insignia");
                if (insignia != null && insignia.childCount == 0)
                {
                    AllianceBadge.CreateOnSprite(insignia.gameObject, alliance.Info.Insignia, true);
                }
                NGUIUtils.setLabel(button.gameObject, "Label", alliance.Info.Name);
            }
            else
            {
                NGUIUtils.setLabel(button.gameObject, "Label", Localizer.lookup("ui", "alliance_button"));
            }
        }

        /// <summary>
        /// True when the alliance screen may open; while alliances are locked a notice says at
        /// which command rank they open, and the answer is false.
        /// </summary>
        public static bool allianceClicked()
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            if (player.CommandRank >= Settings.AllianceUnlockCR)
            {
                return true;
            }

            if (LayerManager.Current != null)
            {
                System.Collections.Generic.Dictionary<string, string> subs = new System.Collections.Generic.Dictionary<string, string>()
                {
                    { "value", Settings.AllianceUnlockCR.ToString() }
                };
                BannerLayer notice = new BannerLayer(Localizer.lookup("notices", "alliance_locked", subs));
                notice.Header = Localizer.lookup("notices", "alliance_lockedHeader");
                notice.AdditionalCameras.Add(NGUIUtils.UiCam);
                LayerManager.Current.addLayer(notice);
            }
            return false;
        }
    }
}
