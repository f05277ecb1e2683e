using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// The blurred backdrop behind a screen or popup. It is made with Create, set up by the caller
    /// in the same frame, and in Start it captures the view of its cameras once (objects excluded
    /// from the blur are left out of the capture), hides the objects of its disabled list and
    /// shows the capture as a texture under its Parent. Dispose shows the hidden objects again and
    /// destroys it.
    /// </summary>
    public class BlurredBackBufferDeferred : MonoBehaviour
    {
        private static List<BlurredBackBufferDeferred> s_active = new List<BlurredBackBufferDeferred>();

        // Set before Start: a shared blur reuses the capture of another open blur.
        public bool UseShared = true;
        public int Depth = 0;
        public float Position = 0f;
        public float FadeTime = 0f;

        private Transform m_parent;
        private GameObject m_target;
        private List<Camera> m_cameras = new List<Camera>();
        private List<GameObject> m_disabled = new List<GameObject>();
        // The objects of m_disabled that this blur hid and must show again.
        private List<GameObject> m_hidden = new List<GameObject>();
        private List<GameObject> m_excluded = new List<GameObject>();
        private UITexture m_texture;
        private RenderTexture m_capture;
        private bool m_ownsCapture;
        private bool m_started;
        private float m_fade;

        public static GameObject Create(GameObject target = null, params Camera[] cameras)
        {
            GameObject go = new GameObject("BlurredBackBuffer");
            BlurredBackBufferDeferred blur = go.AddComponent<BlurredBackBufferDeferred>();
            blur.m_target = target;
            if (target != null)
            {
                go.layer = target.layer;
                // The camera that draws the target is blurred along with the given ones.
                blur.AddCamera(NGUITools.FindCameraForLayer(target.layer));
            }
            if (cameras != null)
            {
                foreach (Camera camera in cameras)
                {
                    blur.AddCamera(camera);
                }
            }
            return go;
        }

        public static void Dispose(GameObject blurredBackBuffer)
        {
            if (blurredBackBuffer == null)
            {
                return;
            }
            BlurredBackBufferDeferred blur = blurredBackBuffer.GetComponent<BlurredBackBufferDeferred>();
            if (blur != null)
            {
                blur.release();
            }
            Destroy(blurredBackBuffer);
        }

        public Transform Parent
        {
            get { return m_parent; }
            set { m_parent = value; }
        }

        public void AddCamera(Camera camera)
        {
            if (camera != null && !m_cameras.Contains(camera))
            {
                m_cameras.Add(camera);
            }
        }

        public void AddCamera(List<Camera> cameras)
        {
            if (cameras == null)
            {
                return;
            }
            foreach (Camera camera in cameras)
            {
                AddCamera(camera);
            }
        }

        public void AddToDisabledList(GameObject obj)
        {
            if (obj == null || m_disabled.Contains(obj))
            {
                return;
            }
            m_disabled.Add(obj);
            // After Start the object is hidden at once.
            if (m_started)
            {
                hide(obj);
            }
        }

        public void AddToDisabledList(List<GameObject> objs)
        {
            if (objs == null)
            {
                return;
            }
            foreach (GameObject obj in objs)
            {
                AddToDisabledList(obj);
            }
        }

        /// <summary>
        /// Takes the named object out of the disabled list and hands it to the caller, who shows it
        /// again later: it stays hidden.
        /// </summary>
        public GameObject RemoveGameObjectFromDisabled(string name)
        {
            GameObject found = m_disabled.Find(o => o != null && o.name == name);
            if (found != null)
            {
                m_disabled.Remove(found);
                m_hidden.Remove(found);
            }
            return found;
        }

        public void ExcludeFromBlur(GameObject obj)
        {
            if (obj != null && !m_excluded.Contains(obj))
            {
                m_excluded.Add(obj);
            }
        }

        /// <summary>
        /// Moves the backdrop under Parent, on its layer, at the z of Position and the depth of
        /// Depth.
        /// </summary>
        public void updateParent()
        {
            if (m_parent != null)
            {
                transform.parent = m_parent;
                gameObject.layer = m_parent.gameObject.layer;
            }
            transform.localPosition = new Vector3(0f, 0f, Position);
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            if (m_texture != null)
            {
                m_texture.depth = Depth;
            }
        }

        private void Start()
        {
            m_texture = gameObject.AddComponent<UITexture>();
            capture();
            m_texture.mainTexture = m_capture;
            updateParent();
            foreach (GameObject obj in m_disabled)
            {
                hide(obj);
            }
            m_fade = 0f;
            setAlpha(FadeTime > 0f ? 0f : 1f);
            m_started = true;
            s_active.Add(this);
        }

        private void Update()
        {
            if (FadeTime > 0f && m_fade < FadeTime)
            {
                m_fade += Time.deltaTime;
                setAlpha(Mathf.Clamp01(m_fade / FadeTime));
            }
        }

        private void OnDestroy()
        {
            release();
        }

        /// <summary>
        /// Renders the cameras once into the capture, with the layers of the excluded objects
        /// taken out of their culling masks. A shared blur takes the capture of an open blur
        /// instead.
        /// </summary>
        private void capture()
        {
            if (UseShared)
            {
                foreach (BlurredBackBufferDeferred other in s_active)
                {
                    if (other.m_capture != null)
                    {
                        m_capture = other.m_capture;
                        m_ownsCapture = false;
                        return;
                    }
                }
            }

            m_capture = new RenderTexture(Screen.width, Screen.height, 16, RenderTextureFormat.ARGB32);
            m_ownsCapture = true;
            int excludedMask = 0;
            foreach (GameObject obj in m_excluded)
            {
                if (obj != null)
                {
                    excludedMask |= 1 << obj.layer;
                }
            }
            foreach (Camera camera in m_cameras)
            {
                if (camera == null || !camera.enabled)
                {
                    continue;
                }
                int mask = camera.cullingMask;
                RenderTexture target = camera.targetTexture;
                camera.cullingMask = mask & ~excludedMask;
                camera.targetTexture = m_capture;
                camera.Render();
                camera.targetTexture = target;
                camera.cullingMask = mask;
            }
        }

        private void hide(GameObject obj)
        {
            if (obj != null && obj.activeSelf && !m_hidden.Contains(obj))
            {
                obj.SetActive(false);
                m_hidden.Add(obj);
            }
        }

        private void setAlpha(float alpha)
        {
            if (m_texture != null)
            {
                Color c = m_texture.color;
                c.a = alpha;
                m_texture.color = c;
            }
        }

        /// <summary>
        /// Shows the objects this blur hid, and lets go of its capture. Runs once.
        /// </summary>
        private void release()
        {
            s_active.Remove(this);
            foreach (GameObject obj in m_hidden)
            {
                if (obj != null)
                {
                    obj.SetActive(true);
                }
            }
            m_hidden.Clear();
            m_disabled.Clear();
            // A capture that another open blur shares is left to it.
            if (m_capture != null && m_ownsCapture && !s_active.Exists(b => b.m_capture == m_capture))
            {
                m_capture.Release();
            }
            m_capture = null;
            if (m_texture != null)
            {
                m_texture.mainTexture = null;
            }
        }
    }
}
