using UnityEngine;

namespace metaMap
{
	/// <summary>
	/// The camera of the meta map, looking at the planet at the origin (radius 1, as MetaMapManager has it).
	/// Its zoom is its distance from the planet's centre: close in it shows a sector's detail, further out
	/// a zone's, then the world. The player's drag turns it around the planet and a pinch moves it in
	/// or out; each move is told to the map (MetaMapDispatcher's pan, zoom and view events).
	/// </summary>
	public class MetaCamera : MonoBehaviour
	{
		public const float SECTOR_DETAIL_THRESHOLD = 1.5f;
		public const float ZONE_DETAIL_THRESHOLD = 3f;
		// The nearest and furthest the camera comes to the planet's centre.
		public const float MIN_ZOOM = 1.2f;
		public const float MAX_ZOOM = 6f;

		// Where the camera starts when the scene leaves it at the planet's centre: over a sector.
		public const float START_ZOOM = 1.4f;
		// Degrees the camera turns for a pixel dragged, a unit away from the planet's surface.
		private const float PAN_DEGREES_PER_PIXEL = 0.1f;
		// The camera stays off the poles.
		private const float MAX_LATITUDE = 80f;

		public static MetaCamera Instance;

		private float m_theta;
		private float m_phi;
		private float m_zoom;
		// The distance between the two fingers of a pinch in the last frame; 0 when there was none.
		private float m_pinch;
		private bool m_announced;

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

		private void Start()
		{
			if (CurrentZoom < MIN_ZOOM)
			{
				place(0f, 0f, START_ZOOM);
			}
			else
			{
				place(CurrentThetaAngle, CurrentPhiAngle, CurrentZoom);
			}
		}

		/// <summary>
		/// The player's drag turns the camera around the planet, a pinch (or the mouse's wheel) moves it
		/// nearer or further.
		/// </summary>
		private void Update()
		{
			// The map's listeners hear where the camera is once the map is built.
			if (!m_announced && MetaMapInstance.Instance != null && !MetaMapInstance.Instance.Paused())
			{
				m_announced = true;
				raise(MetaMapDispatcher.Instance.OnPan);
				raise(MetaMapDispatcher.Instance.OnZoom);
			}

			float theta = m_theta;
			float phi = m_phi;
			float zoom = m_zoom;
			Touch[] touches = Input.touches;
			if (touches.Length >= 2)
			{
				float distance = (touches[0].position - touches[1].position).magnitude;
				if (m_pinch > 0f && distance > 0f)
				{
					zoom = m_zoom * m_pinch / distance;
				}
				bool lifted = touches[0].phase == TouchPhase.Ended || touches[1].phase == TouchPhase.Ended;
				m_pinch = lifted ? 0f : distance;
			}
			else
			{
				m_pinch = 0f;
				if (touches.Length == 1 && touches[0].phase != TouchPhase.Began)
				{
					float degrees = PAN_DEGREES_PER_PIXEL * (m_zoom - 1f);
					theta -= touches[0].deltaPosition.x * degrees;
					phi -= touches[0].deltaPosition.y * degrees;
				}
			}
			float wheel = Input.GetAxis("Mouse ScrollWheel");
			if (wheel != 0f)
			{
				zoom *= 1f - wheel;
			}
			moveTo(theta, phi, zoom);
		}

		/// <summary>
		/// Turns the camera over the point (a sector's position), at the given distance from the
		/// planet's centre.
		/// </summary>
		public void lookAt(Vector3 point, float zoom)
		{
			moveTo(Mathf.Atan2(point.x, point.z) * Mathf.Rad2Deg, Mathf.Asin(Mathf.Clamp(point.normalized.y, -1f, 1f)) * Mathf.Rad2Deg, zoom);
		}

		/// <summary>
		/// Moves the camera to the angles and distance (kept within their bounds) and tells the map's
		/// listeners what changed: a pan, a zoom, and a move between the sector, zone and world views.
		/// </summary>
		private void moveTo(float theta, float phi, float zoom)
		{
			phi = Mathf.Clamp(phi, -MAX_LATITUDE, MAX_LATITUDE);
			zoom = Mathf.Clamp(zoom, MIN_ZOOM, MAX_ZOOM);
			bool panned = theta != m_theta || phi != m_phi;
			float oldZoom = m_zoom;
			if (!panned && zoom == oldZoom)
			{
				return;
			}
			place(theta, phi, zoom);
			if (panned)
			{
				raise(MetaMapDispatcher.Instance.OnPan);
			}
			if (zoom == oldZoom)
			{
				return;
			}
			raise(MetaMapDispatcher.Instance.OnZoom);
			int from = view(oldZoom);
			int to = view(zoom);
			if (from == 0 && to > 0)
			{
				raise(MetaMapDispatcher.Instance.OnSectorToZone);
			}
			if (from < 2 && to == 2)
			{
				raise(MetaMapDispatcher.Instance.OnZoneToWorld);
			}
			if (from == 2 && to < 2)
			{
				raise(MetaMapDispatcher.Instance.OnWorldToZone);
			}
			if (from > 0 && to == 0)
			{
				raise(MetaMapDispatcher.Instance.OnZoneToSector);
			}
		}

		// 0 the sector view, 1 the zone view, 2 the world.
		private static int view(float zoom)
		{
			return zoom <= SECTOR_DETAIL_THRESHOLD ? 0 : zoom <= ZONE_DETAIL_THRESHOLD ? 1 : 2;
		}

		private void place(float theta, float phi, float zoom)
		{
			m_theta = theta;
			m_phi = phi;
			m_zoom = zoom;
			float t = theta * Mathf.Deg2Rad;
			float p = phi * Mathf.Deg2Rad;
			transform.position = new Vector3(Mathf.Cos(p) * Mathf.Sin(t), Mathf.Sin(p), Mathf.Cos(p) * Mathf.Cos(t)) * zoom;
			transform.LookAt(Vector3.zero);
		}

		private static void raise(MetaMapDispatcher.onEvent listeners)
		{
			if (listeners != null)
			{
				listeners();
			}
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

		// A tap on a sector tells its state machine; from further out, it brings the camera down over
		// the sector first.
		private void OnClick()
		{
			GameObject sector = touchedSector();
			if (sector != null && enabled)
			{
				if (CurrentZoom >= SECTOR_DETAIL_THRESHOLD)
				{
					lookAt(sector.transform.position, START_ZOOM);
				}
				sector.SendMessage(SectorAI.CLICKED);
			}
		}
	}
}
