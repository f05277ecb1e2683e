/*
 * Fades a decoy rig's material in, holds it there, and fades it out once Killed is set, by writing
 * _FadeAmount on each update. Each fade lasts half a second and runs between MIN_FADE_VALUE and
 * MAX_FADE_VALUE. Market-screen instances use a narrower range and a lighter outline.
 */
using UnityEngine;

namespace units {
  public class DecoyRigFX {
    private float MAX_FADE_VALUE = -3.5f;
    private const float FADE_TIME = 0.5f;
    private float MIN_FADE_VALUE;

    private Material m_material;
    private float m_fadeInTime;
    private float m_fadeOutTime;
    public bool Killed;

    public DecoyRigFX(GameObject obj, bool isMarketScreen) {
      Transform decoyrig = utils.UnityUtils.getTransform(obj, "Mech_Decoy_Alpha");
      if (decoyrig != null) {
        Renderer renderer = decoyrig.GetComponent<Renderer>();
        if (renderer != null) {
          // Reading renderer.material gives this renderer its own material instance, so these
          // settings do not change other objects using the shared material.
          m_material = renderer.material;
          if (isMarketScreen) {
            m_material.SetFloat("_OutlineAmount", 0.005f);
            m_material.SetFloat("_InterferenceLineSize", 0.5f);
            m_material.SetFloat("_InterferenceLineSpeed", 1.0f);
          } else {
            m_material.SetFloat("_OutlineAmount", 0.033f);
            m_material.SetFloat("_InterferenceLineSize", .33f);
            m_material.SetFloat("_InterferenceLineSpeed", 1.0f);
          }
        }
      }
      // Outside the market screen, MIN_FADE_VALUE keeps its default of 0, so the fade runs between
      // 0 and -3.5.
      if (isMarketScreen) {
        MIN_FADE_VALUE = .6f;
        MAX_FADE_VALUE = -1.0f;
      }
      reset();
    }

    public void dispose() {
      m_material = null;
    }

    public void reset() {
      Killed = false;
      m_fadeInTime = 0.0f;
      m_fadeOutTime = FADE_TIME;
    }

    /// <summary>
    /// Returns true only after the fade-out ends, and keeps returning true on every later call
    /// until reset. Example: during fade-in, a 0.1 s frame after 0.2 s brings the time to 0.3,
    /// which is 60 percent of the way from MIN to MAX.
    /// </summary>
    public bool update(float time) {
      if (m_fadeInTime < FADE_TIME) {
        m_fadeInTime += time;
        float value = m_fadeInTime/FADE_TIME;
        value = NGUIMath.Lerp(MIN_FADE_VALUE, MAX_FADE_VALUE, value);
        m_material.SetFloat("_FadeAmount", value);
      } else if (!Killed) {
        m_material.SetFloat("_FadeAmount", MAX_FADE_VALUE);
      } else if (m_fadeOutTime > 0f) {
        // The fade-out uses the same lerp with a falling fraction, moving from MAX back towards
        // MIN.
        m_fadeOutTime -= time;
        float value = m_fadeOutTime/FADE_TIME;
        value = NGUIMath.Lerp(MIN_FADE_VALUE, MAX_FADE_VALUE, value);
        m_material.SetFloat("_FadeAmount", value);
      } else {
        m_material.SetFloat("_FadeAmount", MIN_FADE_VALUE);
        return true;
      }
      return false;
    }
  }
}
