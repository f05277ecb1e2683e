using System;

namespace utils
{
	public class TimeUtils
	{
		static long m_worldTimeStart = -1;
		static long m_serverStart = -1;
		static float m_serverStartRealtime;

		/// <summary>
		/// Sets the server's time (seconds since 1970, UTC) as the session starts; getServerTime
		/// follows it from then on with the device's clock.
		/// </summary>
		public static void Init(long serverTime)
		{
			m_serverStart = serverTime;
			m_serverStartRealtime = UnityEngine.Time.realtimeSinceStartup;
		}

		/// <summary>
		/// The device's time zone: minutes ahead of UTC.
		/// </summary>
		public static int getUtcOffsetMinutes()
		{
			return (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes;
		}

		/// <summary>
		/// A duration in seconds in its two largest units: "2d 3h", "1h 5m", "4m 10s", "45s".
		/// </summary>
		public static string format(long seconds)
		{
			if (seconds < 0)
			{
				seconds = 0;
			}
			long d = seconds / 86400, h = seconds / 3600 % 24, m = seconds / 60 % 60, s = seconds % 60;
			if (d > 0)
			{
				return d + "d " + h + "h";
			}
			if (h > 0)
			{
				return h + "h " + m + "m";
			}
			if (m > 0)
			{
				return m + "m " + s + "s";
			}
			return s + "s";
		}

		/// <summary>
		/// How long ago, in whole days, a time that many seconds back was: "today", "1 day ago",
		/// "5 days ago".
		/// </summary>
		public static string formatDaysAgo(long seconds)
		{
			long days = Math.Max(0, seconds) / 86400;
			if (days == 0)
			{
				return Localizer.lookup("ui", "time_today");
			}
			return Localizer.lookup("ui", days == 1 ? "time_dayAgo" : "time_daysAgo", Localizer.sub("value", days.ToString()));
		}

		/// <summary>
		/// Starts the world's clock again (a scene is set up or torn down).
		/// </summary>
		public static void Reset()
		{
			m_worldTimeStart = -1;
		}

		/// <summary>
		/// The server time the world runs on: it is read once after each Reset and then advances
		/// with the game's time, so a scene sees one steady clock.
		/// </summary>
		public static long getWorldTime()
		{
			if (m_worldTimeStart < 0)
			{
				m_worldTimeStart = getServerTime() - (long)UnityEngine.Time.time;
			}
			return m_worldTimeStart + (long)UnityEngine.Time.time;
		}

		/// <summary>
		/// The server's time in seconds since 1970 (UTC).
		/// </summary>
		public static long getServerTime()
		{
			if (m_serverStart < 0)
			{
				return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			}
			return m_serverStart + (long)(UnityEngine.Time.realtimeSinceStartup - m_serverStartRealtime);
		}
	}
}
