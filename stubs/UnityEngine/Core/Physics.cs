// Stand-in for the Unity engine: layers, box and capsule colliders with a ray test against boxes,
// input on a device without keys (the host's taps and drags), quality levels and the social
// platform's signed-out user.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class LayerMask
	{
		// Unity's built-in layers; the project's own layers get the next free index on first ask.
		static readonly List<string> s_names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

		public static int NameToLayer(string layerName)
		{
			int i = s_names.IndexOf(layerName);
			if (i < 0)
			{
				if (s_names.Count < 8)
				{
					s_names.AddRange(new string[8 - s_names.Count]);
				}
				if (s_names.Count >= 32)
				{
					return -1;
				}
				s_names.Add(layerName);
				i = s_names.Count - 1;
			}
			return i;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
		public float distance;

		public Transform transform
		{
			get { return collider != null ? collider.transform : null; }
		}
	}

	public static class Physics
	{
		static readonly HashSet<(int, int)> s_ignoredPairs = new HashSet<(int, int)>();
		static readonly HashSet<(int, int)> s_ignoredLayers = new HashSet<(int, int)>();

		public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
		{
			Set(s_ignoredPairs, a.GetInstanceID(), b.GetInstanceID(), ignore);
		}

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			Set(s_ignoredLayers, layer1, layer2, ignore);
		}

		static void Set(HashSet<(int, int)> set, int a, int b, bool ignore)
		{
			(int, int) key = a < b ? (a, b) : (b, a);
			if (ignore)
			{
				set.Add(key);
			}
			else
			{
				set.Remove(key);
			}
		}

		// The nearest enabled box collider on an active object of the mask's layers that the ray meets
		// (the box is axis-aligned, scaled by the object's scale).
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			float best = distance;
			bool found = false;
			foreach (GameObject go in EngineHost.LiveObjects())
			{
				if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
				{
					continue;
				}
				foreach (BoxCollider box in go.GetComponents<BoxCollider>())
				{
					if (!box.enabled)
					{
						continue;
					}
					Vector3 s = go.transform.lossyScale;
					Bounds b = new Bounds(go.transform.TransformPoint(box.center), new Vector3(box.size.x * Mathf.Abs(s.x), box.size.y * Mathf.Abs(s.y), box.size.z * Mathf.Abs(s.z)));
					float d;
					if (Intersect(ray, b, out d) && d <= best)
					{
						best = d;
						found = true;
						hitInfo = new RaycastHit { collider = box, point = ray.GetPoint(d), distance = d };
					}
				}
			}
			return found;
		}

		// Slab test of a ray against a box.
		static bool Intersect(Ray ray, Bounds b, out float dist)
		{
			float tmin = 0f, tmax = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				float o = ray.origin[i], d = ray.direction[i], lo = b.min[i], hi = b.max[i];
				if (Mathf.Abs(d) < 1e-8f)
				{
					if (o < lo || o > hi)
					{
						dist = 0f;
						return false;
					}
					continue;
				}
				float t1 = (lo - o) / d, t2 = (hi - o) / d;
				tmin = Mathf.Max(tmin, Mathf.Min(t1, t2));
				tmax = Mathf.Min(tmax, Mathf.Max(t1, t2));
			}
			dist = tmin;
			return tmin <= tmax;
		}
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
	}

	public enum KeyCode
	{
		Escape = 27,
		Menu = 319
	}

	// A device with neither touch screen nor keys: the host's clicks reach NGUI through UICamera, and
	// each holds the mouse's button down through the next frame, let go the frame after (Tap). A
	// click on the screen outside the UI is a touch in that frame as well; a drag is one finger or
	// two moving over a few frames (Drag).
	public static class Input
	{
		static int s_heldFrame = -1;
		static int s_touchFrame = -1;
		static Vector3 s_position;

		// The host's tap: the button is down in the next frame and up in the one after. A tap on the
		// screen (not on a UI widget, which NGUI takes) is also one touch there, at the pointer.
		public static void Tap(bool screen = false)
		{
			s_heldFrame = Time.frameCount + 1;
			s_touchFrame = screen ? s_heldFrame : -1;
		}

		// The host's tap on the screen at that point, where the pointer stays.
		public static void Tap(Vector3 screenPosition)
		{
			s_position = screenPosition;
			Tap(true);
		}

		// The host's drag: fingers that touch the screen at their start in the next frame, move a step
		// a frame and lift at their end after the given steps, as a finger does (two for a pinch).
		public static void Drag(Vector2[] from, Vector2[] to, int steps)
		{
			s_dragFrom = from;
			s_dragTo = to;
			s_dragSteps = Math.Max(1, steps);
			s_dragFrame = Time.frameCount + 1;
		}

		static int s_dragFrame = -1;
		static int s_dragSteps;
		static Vector2[] s_dragFrom;
		static Vector2[] s_dragTo;

		// The fingers of the drag in this frame; null when no drag is under way.
		static Touch[] DragTouches()
		{
			int step = Time.frameCount - s_dragFrame;
			if (s_dragFrame < 0 || step < 0 || step > s_dragSteps)
			{
				return null;
			}
			Touch[] fingers = new Touch[s_dragFrom.Length];
			for (int i = 0; i < fingers.Length; i++)
			{
				Vector2 position = Vector2.Lerp(s_dragFrom[i], s_dragTo[i], (float)step / s_dragSteps);
				Vector2 previous = Vector2.Lerp(s_dragFrom[i], s_dragTo[i], (float)Math.Max(0, step - 1) / s_dragSteps);
				TouchPhase phase = step == 0 ? TouchPhase.Began : step == s_dragSteps ? TouchPhase.Ended : TouchPhase.Moved;
				fingers[i] = new Touch { fingerId = i, position = position, deltaPosition = position - previous, phase = phase };
			}
			return fingers;
		}

		internal static void Reset()
		{
			s_heldFrame = -1;
			s_touchFrame = -1;
			s_dragFrame = -1;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return false;
		}

		public static bool touchSupported
		{
			get { return false; }
		}

		public static int touchCount
		{
			get { return touches.Length; }
		}

		public static Touch[] touches
		{
			get
			{
				Touch[] drag = DragTouches();
				if (drag != null)
				{
					return drag;
				}
				return Time.frameCount == s_touchFrame ? new Touch[] { new Touch { position = mousePosition, phase = TouchPhase.Began } } : new Touch[0];
			}
		}

		// The pointer: where the last tap was, or the first finger of a drag.
		public static Vector3 mousePosition
		{
			get
			{
				Touch[] drag = DragTouches();
				return drag != null ? new Vector3(drag[0].position.x, drag[0].position.y, 0f) : s_position;
			}
		}

		public static bool GetMouseButton(int button)
		{
			Touch[] drag = DragTouches();
			return button == 0 && (Time.frameCount == s_heldFrame || (drag != null && drag[0].phase != TouchPhase.Ended));
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && Time.frameCount == s_heldFrame;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && Time.frameCount == s_heldFrame + 1;
		}

		public static float GetAxis(string axisName)
		{
			return 0f;
		}
	}

	public static class QualitySettings
	{
		static int s_level = 3;

		// The project's quality levels, as Unity's default set names them.
		public static string[] names
		{
			get { return new string[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; }
		}

		public static int GetQualityLevel()
		{
			return s_level;
		}

		public static void SetQualityLevel(int index)
		{
			if (index >= 0 && index < names.Length)
			{
				s_level = index;
			}
		}
	}

	// The device's social platform (Game Center): its local user is signed out and has no friends.
	public static class Social
	{
		static readonly LocalUser s_localUser = new LocalUser();

		public static ILocalUser localUser
		{
			get { return s_localUser; }
		}

		sealed class LocalUser : ILocalUser
		{
			public string id { get { return string.Empty; } }
			public string userName { get { return string.Empty; } }
			public Texture2D image { get { return null; } }
			public bool authenticated { get { return false; } }
			public IUserProfile[] friends { get { return new IUserProfile[0]; } }

			public void LoadFriends(Action<bool> callback)
			{
				callback(false);
			}
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string id { get; }
		string userName { get; }
		Texture2D image { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
		IUserProfile[] friends { get; }
		void LoadFriends(Action<bool> callback);
	}
}
