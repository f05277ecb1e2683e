using UnityEngine;
using utils;

namespace combat
{
	/// <summary>
	/// A blinking unit vanishes: its renderers go off and the blink effect plays where it stands
	/// and where it is going.
	/// </summary>
	public class StartBlinkFX : CombatEvent
	{
		public const string BLINK_START_FX = "fx:prefabs/misc/BlinkFXStart";

		private Vector3 m_destination;
		private int m_lutIndex;

		public StartBlinkFX(int owner, Vector3 destination, int lutIndex) : base(owner)
		{
			m_destination = destination;
			m_lutIndex = lutIndex;
		}

		public override void execute()
		{
			GameObject obj = getObject(m_owner);
			if (obj == null)
			{
				return;
			}
			showRenderers(obj, false);
			new CreateFXLUT(BLINK_START_FX, obj.transform.position, obj.transform.rotation, m_lutIndex).execute();
			new CreateFXLUT(BLINK_START_FX, m_destination, obj.transform.rotation, m_lutIndex).execute();
		}

		public static void showRenderers(GameObject obj, bool show)
		{
			foreach (Renderer renderer in obj.GetComponentsInChildren<Renderer>())
			{
				renderer.enabled = show;
			}
		}
	}
}
