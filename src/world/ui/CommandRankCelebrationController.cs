/*
 * Shows a rank-up celebration over a blurred copy of the main camera view, then hands over to the
 * command-rank levelup screen. Create spawns the RankUp UI and attaches this component. Start
 * labels the screen, plays the sound and builds the 3D rank digits, hidden under m_root. Update
 * waits out m_pause, then reveals the digits and shrinks them from 900 to 300 scale. Accepting, by
 * the button or the back key, disposes the blur and puts the stored back handler back. It then
 * opens LevelupController with commandRank set, passes m_onClosed along and destroys this object.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;
using utils;

namespace world.ui
{
    public class
        CommandRankCelebrationController : MonoBehaviour
    {
        private GameObject m_blurredBackground;
        private GameObject m_root;
        /// <summary>
        /// Back handler returned by setOnBack in Start; OnAcceptCelebration passes it back to
        /// setOnBack and then drops it.
        /// </summary>
        private Engine.ProcessManager.Callback m_onBackFurther;
        private int m_newLevel;
        /// <summary>
        /// m_pause delays the reveal and m_timeout drives the shrink. m_time is the time summed
        /// since the reveal, so the shrink speeds up every frame.
        /// </summary>
        private float m_timeout;
        private float m_time;
        private float m_pause;
        /// <summary>
        /// Set once createCommandRankNumbers turns the item camera on, so OnDestroy turns it off
        /// only in that case.
        /// </summary>
        private bool m_itemCamEnabled;

        protected System.Action m_onClosed;

        /// <summary>
        /// Objects and cameras queued for the blurred background; Awake and Start forward them and
        /// then empty the lists.
        /// </summary>
        private List<GameObject> m_disabledList = new List<GameObject> ();
        private List<Camera> m_additionalCameras = new List<Camera> ();

        /// <summary>
        /// If Awake runs during AddComponent, the lists are still empty there, and the disabled
        /// objects queued here reach the blurred background in Start.
        /// </summary>
        public static void Create(int newLevel, System.Action onClosed, params GameObject[] disabledObjects) {
            GameObject obj = NGUIUtils.Create("UI/Game/RankUp", 1);
            CommandRankCelebrationController script  = obj.AddComponent<CommandRankCelebrationController>();
            script.m_newLevel = newLevel;
            script.m_onClosed = onClosed;
            script.m_disabledList.AddRange(disabledObjects);
        }

        private void Awake() {
            // The object is kept inactive while the blur is built and is reactivated at the end of
            // Awake.
            gameObject.SetActive(false);

            m_blurredBackground = BlurredBackBufferDeferred.Create(null, new Camera[] { Camera.main } );

            utils.UnityUtils.pauseRendering(false);

            BlurredBackBufferDeferred script = m_blurredBackground.GetComponent<BlurredBackBufferDeferred>();
            script.Parent = gameObject.transform;
            script.Depth = 0;
            
            script.AddCamera(Camera.main);
            
            script.AddToDisabledList(m_disabledList);
            
            script.AddCamera(m_additionalCameras);
            
            m_itemCamEnabled = false;
            
            // Emptied after forwarding so Start does not hand the same entries over a second time.
            m_additionalCameras.Clear();
            m_disabledList.Clear();

            gameObject.SetActive(true);
        }
        
        /// <summary>
        /// Does nothing until createCommandRankNumbers has made m_root. With dt fixed at 0.1 from
        /// the reveal frame on, m_time runs 0.1, 0.2, 0.3, 0.4, 0.5 and m_timeout runs 0.9, 0.7,
        /// 0.4, 0.0, -0.5. That gives scales 840, 720, 540, 300, 300, and the block then stops
        /// because m_timeout is below zero.
        /// </summary>
        private void Update() {
            if (m_root != null) {
                float dt = Time.deltaTime;
                
                if (m_pause > 0f) {
                    m_pause -= dt;
                    // The frame that ends the pause also runs the shrink step below, since m_pause
                    // is now at or below zero.
                    if (m_pause <= 0f) {
                        m_timeout = 1.0f;
                        m_root.SetActive(true);
                    }
                } 
                
                if (m_pause <= 0f && m_timeout >= 0f) {
                    
                    m_time += dt;
                    m_timeout -= m_time;
                    
                    float ratio = Mathf.Clamp01(m_timeout / 1.0f);

                    // Ratio 1 gives 900 and ratio 0 gives 300, the same scale
                    // createCommandRankNumbers sets, so the digits settle at their laid-out size.
                    m_root.transform.localScale = Vector3.one * (300 + (600 * ratio));
                }
            }
        }
        
        public void AddCamera(Camera[] array) {
            foreach(Camera cam in array) {
                AddCamera(cam);
            }
        }
        
        /// <summary>
        /// The null guard recreates the list; entries are only picked up in Awake and Start, so
        /// cameras added after Start are not forwarded.
        /// </summary>
        public void AddCamera(Camera cam) {
            if (m_additionalCameras == null) {
                m_additionalCameras = new List<Camera>();
            }
            m_additionalCameras.Add(cam);
        }
        
        public void AddToDisabled(GameObject[] array) {
            foreach (GameObject go in array) {
                AddToDisabled(go);
            }
        }
        
        public void AddToDisabled(GameObject go) {
            if (m_disabledList == null) {
                m_disabledList = new List<GameObject>();
            }
            m_disabledList.Add(go);
        }
        
        protected virtual void Start() {
            if (m_disabledList.Count > 0) {
                m_blurredBackground.GetComponent<BlurredBackBufferDeferred>().AddToDisabledList(m_disabledList);
                m_disabledList.Clear();
            }
            
            if (m_additionalCameras.Count > 0) {
                m_blurredBackground.GetComponent<BlurredBackBufferDeferred>().AddCamera(m_additionalCameras);
                m_additionalCameras.Clear();
            }

            NGUIUtils.setClick(gameObject, "Button01", new EventDelegate.Callback(OnAcceptCelebration));
            NGUIUtils.setLabel(gameObject, "Label Header", Header);
            NGUIUtils.setLabel(gameObject, "Label Subheader", Body);
            
            Transform btn1 = UnityUtils.getTransform(gameObject, "Button01");
            
            NGUIUtils.setLabel(btn1.gameObject, "Label", Localizer.lookup("ui", "levelup_continue", null));
            
            Engine.audio.AudioManager.Instance.queue("commandRankUpgrade", 0);
            
            createCommandRankNumbers();

            // Installs onBackButton so the back key accepts the celebration; the handler returned
            // here is restored in OnAcceptCelebration.
            m_onBackFurther = Engine.ProcessManager.setOnBack(onBackButton);
        }
        
        private void OnDestroy() {
            if (m_itemCamEnabled) {
                NGUIUtils.enableItemCamera(false, false);
            }
        }
        
        protected virtual void createCommandRankNumbers() {
            // The digits stay hidden for 0.75 seconds before Update reveals them.
            m_pause = 0.75f;
            
            NGUIUtils.enableItemCamera(false, true);
            m_itemCamEnabled = true;
            
            Transform panel = UnityUtils.getTransform(gameObject, "Panel");
            List<int> ranks = new List<int>();
            if (m_newLevel < 10)
            {
                ranks.Add(m_newLevel);
            }
            else
            {
                int ones = m_newLevel % 10;
                int tens = m_newLevel / 10;
                ranks.Add(tens);
                ranks.Add(ones);
            }
            
            m_root = new GameObject();
            m_root.transform.parent = panel;
            
            const float height = 300.0f;
            // The digits are built under m_root; the width is 0 for a single digit, which keeps it
            // at x 0.
            float width = CreateNumber (m_root.transform, m_newLevel, NGUIUtils.LAYER_UI_OBJECT);
            
            // Shifting left by half the returned width times the final 300 scale centres a
            // two-digit number on the panel.
            m_root.transform.localPosition = new Vector3(-0.5f * width * height, 15f, -100f);
            m_root.transform.localScale = Vector3.one * height;
            
            m_root.SetActive(false);
        }
        
        protected virtual string Header {
            get {
                return Localizer.lookup("ui", "rankup_header", null);
            }
        }
        
        protected virtual string Body {
            get {
                return Localizer.lookup("ui", "rankup_subheader", Localizer.sub("value", m_newLevel.ToString()));
            }
        }
        
        /// <summary>
        /// The levelup screen is opened before this object is destroyed and m_onClosed goes to it.
        /// The caller's callback therefore runs when that screen closes, or at once inside
        /// LevelupController.Create when nothing is unlocked.
        /// </summary>
        protected virtual void OnAcceptCelebration()
        {
            disposeBlurredBackground();
            Engine.ProcessManager.setOnBack(m_onBackFurther);
            m_onBackFurther = null;
            
            LevelupController.Create(m_newLevel, true, m_onClosed);
            Object.Destroy(gameObject);
        }
        
        protected void disposeBlurredBackground() {
            if (m_blurredBackground != null) {
                BlurredBackBufferDeferred.Dispose(m_blurredBackground);
                m_blurredBackground = null;
            }
        } 
        
        private void onBackButton(object data) {
            OnAcceptCelebration();
        }
        
        /// <summary>
        /// Builds one mesh per digit of val under parent and returns the summed slot width. A value
        /// under 10 gives one digit at the origin and a width of 0. For 27 the list is 2 then 7,
        /// which loads CR2 and CR7.
        /// </summary>
        public static float CreateNumber(Transform parent, int val, int layer) {
            List<int> ranks = new List<int>();
            if (val < 10)
            {
                ranks.Add(val);
            }
            else
            {
                int ones = val % 10;
                int tens = val / 10;
                ranks.Add(tens);
                ranks.Add(ones);
            }
            
            Material crMat = MaterialCache.getMaterial ("misc:Materials/CommandRankNumber");

            float count = 0f;
            foreach (int id in ranks)
            {
                GameObject template = TemplateCache.getTemplate("misc:Meshes/CR" + id);
                
                GameObject display = (GameObject)Object.Instantiate(template);
                UnityUtils.SetLayer (display, layer);
                UnityUtils.setMaterial(display, crMat);

                display.transform.parent = parent;

                Vector3 pos = new Vector3(0, 0, 0);
                // Each digit takes its full x extent plus 10 percent and is centred in that slot.
                // Two digits, each 0.5 half-wide, get a width of 1.1, sit at 0.55 and 1.65, and
                // return 2.2.
                if (ranks.Count > 1) {
                    float width =  display.renderer.bounds.extents.x * 2 * 1.1f;
                    pos.x = count + (width * 0.5f);
                    count += width;
                }
                
                display.transform.localRotation = Quaternion.Euler(0, -180, 0);
                display.transform.localPosition = pos;
                display.transform.localScale = Vector3.one;
            }

            return count;
        }

    }
}
