using UnityEngine;

namespace combat
{
	/// <summary>
	/// Sends a message (such as BodyModule.ENABLE_INVULNERABLE) to the unit's object.
	/// </summary>
	public class SendMessage : CombatEvent
	{
		private string m_message;

		public SendMessage(int owner, string message) : base(owner)
		{
			m_message = message;
		}

		public override void execute()
		{
			GameObject obj = getObject(m_owner);
			if (obj != null)
			{
				obj.SendMessage(m_message, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
