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
		// The nearest and furthest the camera comes to the planet's centre.
		public const float MIN_ZOOM = 1.2f;
		public const float MAX_ZOOM = 6f;

		public static MetaCamera Instance;

		public Camera Camera
		{
			get { return GetComponent<Camera>(); }
		}

		public float CurrentZoom
		{
			get { return transform.position.magnitude; }
		}

		/// <summary>
		/// The camera's longitude around the planet, in degrees (0 looking from +z, growing towards +x).
		/// </summary>
		public float CurrentThetaAngle
		{
			get
			{
				Vector3 p = transform.position;
				return Mathf.Atan2(p.x, p.z) * Mathf.Rad2Deg;
			}
		}

		/// <summary>
		/// The camera's latitude above the planet's equator, in degrees.
		/// </summary>
		public float CurrentPhiAngle
		{
			get
			{
				Vector3 p = transform.position;
				float d = p.magnitude;
				return d > 0f ? Mathf.Asin(Mathf.Clamp(p.y / d, -1f, 1f)) * Mathf.Rad2Deg : 0f;
			}
		}

		/// <summary>
		/// The zoom from 0 (nearest) to 1 (furthest).
		/// </summary>
		public float CurrentNormalizedZoom
		{
			get { return Mathf.InverseLerp(MIN_ZOOM, MAX_ZOOM, CurrentZoom); }
		}

		/// <summary>
		/// Turns the player's control of the camera on or off.
		/// </summary>
		public void enable(bool on)
		{
			enabled = on;
		}

		private void Awake()
		{
			Instance = this;
			// The camera hears every touch, to find the sector under it.
			UICamera.genericEventHandler = gameObject;
		}

		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
			if (UICamera.genericEventHandler == gameObject)
			{
				UICamera.genericEventHandler = null;
			}
		}

		/// <summary>
		/// The sector touched (the object under the touch or one of its parents holds its SectorAI);
		/// null when the touch is not on a sector.
		/// </summary>
		private static GameObject touchedSector()
		{
			GameObject touched = UICamera.hoveredObject;
			SectorAI sector = touched != null ? touched.GetComponentInParent<SectorAI>() : null;
			return sector != null ? sector.gameObject : null;
		}

		// A touch going down or up on a sector selects it, then lets it go.
		private void OnPress(bool pressed)
		{
			GameObject sector = touchedSector();
			if (sector == null)
			{
				return;
			}
			MetaMapDispatcher.onSectorEvent touch = pressed ? MetaMapDispatcher.Instance.OnSectorTouchDown : MetaMapDispatcher.Instance.OnSectorTouchUp;
			if (touch != null)
			{
				touch(sector);
			}
		}

		// A tap on a sector tells its state machine.
		private void OnClick()
		{
			GameObject sector = touchedSector();
			if (sector != null && enabled)
			{
				sector.SendMessage(SectorAI.CLICKED);
			}
		}
	}
}
