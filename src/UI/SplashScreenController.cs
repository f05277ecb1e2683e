using UnityEngine;
using title;

namespace UI
{
    /// <summary>
    /// The splash screen that covers the game while it loads. ACTIVE tells whether one is up
    /// (the home base keeps its UI camera on under it). The progress is the part of the loading
    /// segments done, of those done and those still running, as a whole percent; the splash's
    /// "Label Progress" shows it.
    /// </summary>
    public class SplashScreenController : MonoBehaviour
    {
        private static SplashScreenController s_instance = null;

        public static bool ACTIVE
        {
            get { return s_instance != null; }
        }

        public static int getProgressPercent()
        {
            int done = ProgressBar.SegmentsComplete;
            int total = done + ProgressBar.Batch.Running.Count;
            if (total == 0)
            {
                return 0;
            }
            return Mathf.RoundToInt(100f * done / total);
        }

        private int m_shown = -1;

        private void Awake()
        {
            s_instance = this;
        }

        private void Update()
        {
            int percent = getProgressPercent();
            if (percent != m_shown)
            {
                m_shown = percent;
                utils.NGUIUtils.setLabel(gameObject, "Label Progress", percent + "%");
            }
        }

        private void OnDestroy()
        {
            if (s_instance == this)
            {
                s_instance = null;
            }
        }
    }
}
