namespace utils
{
	/// <summary>
	/// Frames per second, counted over each whole second of the time given to update. Frames is 0
	/// until the first second has passed.
	/// </summary>
	public static class FPS
	{
		private static int s_frames = 0;
		private static int s_count = 0;
		private static float s_elapsed = 0f;

		public static int Frames
		{
			get { return s_frames; }
		}

		public static void update(float time)
		{
			s_count++;
			s_elapsed += time;
			if (s_elapsed >= 1f)
			{
				s_frames = s_count;
				s_count = 0;
				s_elapsed -= 1f;
			}
		}
	}
}
