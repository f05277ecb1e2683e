using System.Collections.Generic;
using UnityEngine;
using utils;

namespace UI
{
    /// <summary>
    /// The player's resources bar, on the home base's HUD or on a screen that shows it (the store,
    /// the mech bay, ...): the resource labels and bars follow the home player on each
    /// OnUpdatePlayerUI, and a HUD that is updated refreshes them every second as well (caps and
    /// amounts also change as structures finish). The HUD that collects resources gives
    /// its resource labels to PlayerStats (where collected resources fly to); the one with the
    /// player's info also shows the alliance button.
    /// </summary>
    public class PlayerHud
    {
        private GameObject m_parent;
        private PlayerResources m_resources;
        private float m_timeout = REFRESH_TIME;

        private const float REFRESH_TIME = 1f;

        public PlayerHud(GameObject parent, bool collectsResources, bool playerInfo)
        {
            m_parent = parent != null ? parent : NGUIUtils.HUD;
            m_resources = new PlayerResources(m_parent.transform);

            if (collectsResources)
            {
                PlayerStats.ResourceUI = new Transform[]
                {
                    UnityUtils.getTransform(m_parent, "Label PlayerPhazon"),
                    UnityUtils.getTransform(m_parent, "Label PlayerCredits"),
                    UnityUtils.getTransform(m_parent, "Label PlayerMerits")
                };
            }
            if (playerInfo)
            {
                PlayerInfoUI.updateAllianceButtons();
            }

            UIDispatcher.Instance.OnUpdatePlayerUI += onUpdatePlayerUI;
        }

        public void update(float time)
        {
            m_timeout -= time;
            if (m_timeout <= 0f)
            {
                m_timeout = REFRESH_TIME;
                m_resources.OnPlayerUpdated();
            }
        }

        public void dispose()
        {
            UIDispatcher.Instance.OnUpdatePlayerUI -= onUpdatePlayerUI;
            m_resources.Dispose();
            m_resources = null;
            m_parent = null;
        }

        private void onUpdatePlayerUI()
        {
            if (m_resources != null)
            {
                m_resources.OnPlayerUpdated();
            }
        }
    }
}
