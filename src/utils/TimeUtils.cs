using System;

namespace utils
{
	public class TimeUtils
	{
		/// <summary>
		/// The server's time in seconds since 1970 (UTC).
		/// </summary>
		public static long getServerTime()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}
	}
}
