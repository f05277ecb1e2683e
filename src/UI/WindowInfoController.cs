/*
 * Info controller that gives its child named Window its own camera through Window, built in Awake
 * at x -280 and disposed in OnDestroy. setLayer lifts the camera to depth 6 only for the
 * foreground layer; other layers leave the depth unchanged.
 */
using UnityEngine;
using utils;

namespace UI
{
    public class WindowInfoController : Engine.InfoController
    {
        protected Window m_window;

        public WindowInfoController()
        {
        }

        private void Awake()
        {
            Transform windowContainer = UnityUtils.getTransform(gameObject, "Window");
            m_window = new Window(windowContainer.gameObject, -280);
        }

        private void OnDestroy()
        {
            m_window.dispose();
            m_window = null;
        }

        public void setLayer(int layer)
        {
            if (layer == NGUIUtils.LAYER_FOREGROUND)
            {
                m_window.depth(6);
            }
        }
    }
}
