using UnityEngine;
using System.Collections.Generic;

// Manages a list of game objects that are subclasses of Intro.
// Plays each one in turn and deactivates it when it is done playing.
namespace loading
{
    internal class IntroController : MonoBehaviour
    {
        private const float PLAY_DELAY = 0.1f;

        public List<Intro> Intros = new List<Intro>();

        void Start()
        {
            // Defers the first intro by 0.1 s rather than playing inside Start.
            Invoke("PlayNextIntro", PLAY_DELAY);
        }

        Intro m_currentIntro;
        void PlayNextIntro()
        {
            // An empty list, at start or after the last intro, ends the sequence through a message
            // to this object.
            if (Intros == null || Intros.Count <= 0)
            {
                gameObject.SendMessage("OnLogoControllerComplete");
                return;
            }

            if (m_currentIntro != null)
            {
                // hide the finished intro
                m_currentIntro.gameObject.SetActive(false);
            }

            m_currentIntro = Intros[0];
            // Removes each intro as it plays, so the list cannot be replayed.
            Intros.RemoveAt(0);

            // Each intro calls back here when it finishes, chaining them in list order.
            m_currentIntro.Play(PlayNextIntro);
        }
    }
}
