using UnityEngine;

namespace combat
{
	/// <summary>
	/// A blinked unit shows again where it now stands, with the arrival effect.
	/// </summary>
	public class EndBlinkFX : CombatEvent
	{
		public const string BLINK_END_FX = "fx:prefabs/misc/BlinkFXEnd";

		public EndBlinkFX(int owner) : base(owner)
		{
		}

		public override void execute()
		{
			GameObject obj = getObject(m_owner);
			if (obj == null)
			{
				return;
			}
			StartBlinkFX.showRenderers(obj, true);
			new CreateFXLUT(BLINK_END_FX, obj.transform.position, obj.transform.rotation, 0).execute();
		}
	}
}
