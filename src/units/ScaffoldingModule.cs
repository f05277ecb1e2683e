/*
 * Plays a scaffolding effect on a structure. Start finds four children by name, shows only the
 * unpack animation, and sets a timer to the UnPack clip's length. When Update sees that timer drop
 * below zero, it swaps in the bot, the sparks and the main piece, and starts the bot's Repair clip
 * at a random frame. PackUp reverses this by playing UnPack backwards, and destroys the object
 * shortly after the clip ends.
 */
using UnityEngine;

using utils;

namespace units
{
	public class ScaffoldingModule: MonoBehaviour
	{
        public string Type;
        public int Size;

		private GameObject m_bot;
        private GameObject m_anim;
        private GameObject m_sparks;
		private GameObject m_main;

        private float m_animLength;
        private float m_timeout;
		
        private Animation m_animation;
		
		private void Start()
		{
			useGUILayout = false;

            // The bot's name is fixed at 3x3 whatever Size is, while the animation and main piece
            // names use Type and Size. For example, Type Scaffold with Size 2 gives
            // Scaffold2x2_Anim and Scaffold2x2.
            m_bot = UnityUtils.getTransform(gameObject, "Scaffold" + 3 + "x" + 3 + "_Bot").gameObject;
            m_anim = UnityUtils.getTransform(gameObject, Type + Size + "x" + Size + "_Anim").gameObject;
            m_sparks = UnityUtils.getTransform(gameObject, "Sparks").gameObject;
            m_main = UnityUtils.getTransform(gameObject, Type + Size + "x" + Size).gameObject;

            m_anim.tag = "fx";
            
            m_animation = m_anim.GetComponent<Animation>();
            m_animLength = m_animation["UnPack"].length;

            m_bot.SetActive(false);
            m_sparks.SetActive(false);
            m_anim.SetActive(true);
            m_main.SetActive(false);
            
            m_timeout = m_animLength;

            var botanim = m_bot.GetComponent<Animation>();
            if (botanim != null)
            {
                // The bot's Repair clip runs at half speed, and only when the bot has an Animation
                // component.
                botanim["Repair"].speed = 0.5f;
            }
            UnityUtils.SetTag(gameObject, "fx");
        }
		
        private void Update()
		{
            if (m_timeout > 0)
            {
                m_timeout -= Time.deltaTime;
                if (m_timeout < 0)
                {
                    m_bot.SetActive(true);
                    m_sparks.SetActive(true);
                    m_main.SetActive(true);
                    
                    m_anim.SetActive(false);

                    UnityUtils.setRandomAnimationFrame (m_bot, "Repair");
                }
            }
        }
		
        public void PackUp()
		{
            Object.Destroy(gameObject, m_animLength + 0.1f);

            m_bot.SetActive(false);
            m_sparks.SetActive(false);
            m_main.SetActive(false);
            
            m_anim.SetActive(true);
            // A speed of -1 with the time set to the clip length plays UnPack from its end back to
            // its start. Destruction is scheduled 0.1 s after that span.
            m_animation["UnPack"].speed = -1;
            m_animation["UnPack"].time = m_animLength;
            m_animation.Play("UnPack");
		}

        private void OnDestroy()
        {
            gameObject.transform.parent = null;

            m_animation = null;

            m_bot = null;
            m_sparks = null;
            m_anim = null;
            m_main = null;
        }
	}
}
