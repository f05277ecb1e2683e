using System.Collections.Generic;

namespace title
{
	/// <summary>
	/// The title screen's loading bar: the text of the segment that is loading, the segments done
	/// (with the bytes they loaded), and the init jobs that are running.
	/// </summary>
	public class ProgressBar
	{
		public static string SegmentLoading;

		static int m_segmentsComplete;
		static long m_bytesComplete;

		public static int SegmentsComplete
		{
			get { return m_segmentsComplete; }
		}

		/// <summary>
		/// Ends the segment that was loading; size is the bytes it loaded (0 when it loads no bundle).
		/// </summary>
		public static void segmentComplete(int size)
		{
			m_segmentsComplete++;
			m_bytesComplete += size;
		}

		/// <summary>
		/// The names of the init jobs that are running, in the order they started.
		/// </summary>
		public class Batch
		{
			static List<string> m_running = new List<string>();

			public static IList<string> Running
			{
				get { return m_running.AsReadOnly(); }
			}

			public static void Add(string name)
			{
				m_running.Add(name);
			}

			public static void Remove(string name)
			{
				m_running.Remove(name);
			}
		}
	}
}
