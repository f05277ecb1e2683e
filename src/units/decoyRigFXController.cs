/*
 * Loops the decoy fade on a market-screen rig. Each time the countdown runs out, it alternates
 * between three seconds active, which restarts the fade-in, and one second non-active, which
 * starts the fade-out.
 */
using UnityEngine;

namespace units {
  public class DecoyRigFXController : MonoBehaviour {
    private const int STATE_ACTIVE = 0;
    private const int STATE_NONACTIVE = 1;

    private DecoyRigFX m_fx;
    private float m_timeout;
    private int m_state;

    public DecoyRigFXController() {
    }

    private void Start() {
      m_fx = new DecoyRigFX(gameObject, true);
      // m_timeout starts at 0, so the first Update switches to active at once.
      m_state = STATE_NONACTIVE;
    }

    private void Update() {
      float time = Time.deltaTime;
      m_timeout -= time;
      if (m_timeout <= 0f) {
        if (m_state == STATE_ACTIVE) {
          m_state = STATE_NONACTIVE;
          m_timeout = 1.0f;
          m_fx.Killed = true;
        } else {
          m_state = STATE_ACTIVE;
          m_timeout = 3.0f;
          m_fx.reset();
        }
      }
      m_fx.update(time);
    }

    private void OnDestroy() {
      m_fx.dispose();
      m_fx = null;
    }
  }
}
