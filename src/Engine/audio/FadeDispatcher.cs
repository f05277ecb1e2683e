namespace Engine.audio
{
	/// <summary>
	/// Tells listeners how far the screen has faded: value runs from 0 (clear) to 1 (black), and
	/// contextChange is set for the fades that change scene. The full-screen fade calls OnFade as
	/// its value changes; the audio manager follows it to fade the game's sound with the picture.
	/// </summary>
	public class FadeDispatcher
	{
		public delegate void onFade(float value, bool contextChange);

		public static FadeDispatcher Instance = new FadeDispatcher();

		public onFade OnFade;

		public void fade(float value, bool contextChange)
		{
			if (OnFade != null)
			{
				OnFade(value, contextChange);
			}
		}
	}
}
