/*
 * Adds recording toggles to a "Replay Kit" panel: Create enables the panel, attaches this
 * component and stores the launch callback, which Start then wires to "Button Launch". Each toggle
 * flips a local flag, starting false, and copies it into CombatState.
 */
using UnityEngine;
using combat;
using utils;

namespace combat
{
  public class ReplayKitUI : MonoBehaviour
  {
    private bool m_recordVideo;
    private bool m_recordAudio;
    private EventDelegate.Callback m_launchFN;

    public static void Create(GameObject parent, EventDelegate.Callback launchFN)
    {
      Transform t = UnityUtils.getTransform(parent, "Replay Kit");
      t.gameObject.SetActive(true);
      var replayUI = t.gameObject.AddComponent<ReplayKitUI>();
      replayUI.m_launchFN = launchFN;
    }

    public void Start()
    {
      // Start runs after Create has stored m_launchFN, so the launch button receives the callback.
      NGUIUtils.setClick(this.gameObject, "Button Launch", this.m_launchFN, true);
      NGUIUtils.setClick(this.gameObject, "Switch", this.onToggleAudio, true);
      NGUIUtils.setClick(this.gameObject, "Record", this.onToggleRecord, true);
    }

    private void onToggleRecord()
    {
      m_recordVideo = !m_recordVideo;
      CombatState.instance.RecordVideo = m_recordVideo;
    }

    private void onToggleAudio()
    {
      m_recordAudio = !m_recordAudio;
      CombatState.instance.RecordAudio = m_recordAudio;
    }

    public void OnDestroy()
    {
      m_launchFN = null;
    }
  }
}
