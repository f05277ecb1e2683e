using Engine.audio;

namespace combat
{
	/// <summary>
	/// Plays a sound template for the unit of that id (the id picks the audio channel).
	/// </summary>
	public class PlaySound : CombatEvent
	{
		private string m_sound;

		public PlaySound(string sound, int owner) : base(owner)
		{
			m_sound = sound;
		}

		public override void execute()
		{
			if (AudioManager.Instance != null)
			{
				AudioManager.Instance.queue(m_sound, m_owner);
			}
		}
	}
}
