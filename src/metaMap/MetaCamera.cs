using UnityEngine;

namespace metaMap
{
	/// <summary>
	/// The camera of the meta map, looking at the planet at the origin (radius 1, as MetaMapManager has it).
	/// Its zoom is its distance from the planet's centre: close in it shows a sector's detail, further out
	/// a zone's, then the world.
	/// </summary>
	public class MetaCamera : MonoBehaviour
	{
		public const float SECTOR_DETAIL_THRESHOLD = 1.5f;
		public const float ZONE_DETAIL_THRESHOLD = 3f;

		public static MetaCamera Instance;

		public float CurrentZoom
		{
			get { return transform.position.magnitude; }
		}

		private void Awake()
		{
			Instance = this;
		}

		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}
	}
}
