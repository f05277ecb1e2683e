using UnityEngine;
using Platform;
using utils;

namespace combat
{
  /// <summary>
  /// The video recording panel of the deploy screen on Android, where the recorder must start
  /// before the fight: the Record switch marks the fight to be recorded, and launching starts the
  /// recorder (the device asks the player to allow it) before the launch goes on. The game's
  /// audio is always recorded there, so the panel has no microphone switch.
  /// </summary>
  public class AndroidVideoUI : MonoBehaviour
  {
    private bool m_recordVideo;
    private EventDelegate.Callback m_launchFN;

    /// <summary>
    /// The callback is stored right after AddComponent, before Start wires "Button Launch" to
    /// onLaunch.
    /// </summary>
    public static void Create(GameObject parent, EventDelegate.Callback launchFN)
    {
      Transform t = UnityUtils.getTransform(parent, "Android Video");
      t.gameObject.SetActive(true);
      AndroidVideoUI videoUI = t.gameObject.AddComponent<AndroidVideoUI>();
      videoUI.m_launchFN = launchFN;
    }

    public void Start()
    {
      m_recordVideo = false;
      CombatState.instance.RecordVideo = false;
      CombatState.instance.RecordAudio = false;
      NGUIUtils.setClick(this.gameObject, "Button Launch", this.onLaunch, true);
      NGUIUtils.setClick(this.gameObject, "Record", this.onToggleRecord, true);
    }

    private void onToggleRecord()
    {
      m_recordVideo = !m_recordVideo;
      CombatState.instance.RecordVideo = m_recordVideo;
    }

    private void onLaunch()
    {
      if (m_recordVideo && RecordVideoManager.Plugin.isAvailable() && !RecordVideoManager.Plugin.isRecording())
      {
        RecordVideoManager.Plugin.startRecording(false);
      }
      if (m_launchFN != null)
      {
        m_launchFN();
      }
    }

    public void OnDestroy()
    {
      m_launchFN = null;
    }
  }
}
