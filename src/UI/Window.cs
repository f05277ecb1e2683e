/*
 * Creates a dedicated camera that draws only the NGUI window layer into a screen rectangle
 * matching a parent widget, so that layer appears inside the panel on top of the UI. The camera
 * sits under the UI camera's parent at the given x offset. depth changes its depth for good, and
 * moveBack lowers it for a while.
 */
using UnityEngine;
using utils;

namespace UI
{
    public class Window
    {
        private GameObject m_object;
        private Camera m_camera;
        private int m_depth;

        public Window( GameObject parent , float xPos )
        {
            Vector2 dims = Vector2.zero;
            Vector3 pos = dimensions(parent, ref dims);
            
            m_object = new GameObject();
            m_object.name = "WindowCamera";
            m_object.transform.localScale = Vector3.one;
            m_depth = 4;
            m_camera = m_object.AddComponent<Camera>();
            m_camera.nearClipPlane = 0.1f;
            m_camera.farClipPlane = 5.0f;
            m_camera.cullingMask = 1 << NGUIUtils.LAYER_WINDOW;
            m_camera.fieldOfView = 20;
            m_camera.depth = m_depth;
            // Clearing only depth keeps what lower-depth cameras drew and renders the window layer
            // on top.
            m_camera.clearFlags = CameraClearFlags.Depth;
            m_camera.rect = new Rect(pos.x, pos.y, dims.x, dims.y);

            m_object.transform.parent = NGUIUtils.UiCam.transform.parent;
            m_object.transform.position = Vector3.zero;
            m_object.transform.localPosition = new Vector3(xPos, 0, -1400);
            m_object.transform.rotation = Quaternion.identity;
            m_object.transform.localRotation = Quaternion.identity;
        }

        public void dispose()
        {
            GameObject.Destroy(m_object);
            m_object = null;
            m_camera = null;
        }

        public void depth(int d)
        {
            m_camera.depth = d;
            m_depth = d;
        }

        public void moveBack(bool back)
        {
            // true drops the camera to depth 3; false restores the depth last set by the
            // constructor or depth.
            m_camera.depth = (back) ? 3 : m_depth;
        }

        /// <summary>
        /// Converts the widget's pixel size, minus 2, into viewport fractions of the UIRoot's
        /// manual size. It then moves the widget's center viewport point by half that size to the
        /// lower-left corner that Camera.rect expects. Example: a 402 by 302 widget under an 800 by
        /// 600 root, centered at 0.5, 0.5, gives rect 0.25, 0.25, 0.5, 0.5.
        /// </summary>
        private Vector2 dimensions( GameObject parent , ref Vector2 dims)
        {
            UIRoot uiManager = UIRoot.list[0];
            int pad = 2;
            dims = Vector2.zero;
            Vector3 pos = Vector3.zero;

            UISprite sprite = parent.GetComponent<UISprite>();
            if (sprite != null)
            {
                dims.x = (float)(sprite.width - pad) / (float)uiManager.manualWidth;
                dims.y = (float)(sprite.height - pad) / (float)uiManager.manualHeight;
                pos = NGUIUtils.UiCam.WorldToViewportPoint(sprite.transform.position);
            }

            // When both a UISprite and a UIWidget are found, these values replace the sprite's.
            // With neither, the rect has zero size at the origin.
            UIWidget widget = parent.GetComponent<UIWidget>();
            if (widget != null)
            {
                dims.x = (float)(widget.width - pad) / (float)uiManager.manualWidth;
                dims.y = (float)(widget.height - pad) / (float)uiManager.manualHeight;
                pos = NGUIUtils.UiCam.WorldToViewportPoint(widget.transform.position);
            }
            pos.x -= (dims.x * .5f);
            pos.y -= (dims.y * .5f);
            return pos;
        }
    }
}
