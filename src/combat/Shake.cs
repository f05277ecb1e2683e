using System.Collections.Generic;
using UnityEngine;

namespace combat
{
	/// <summary>
	/// Camera shakes: each shake (an impact at a ground point, x and z) jolts the main camera by up
	/// to its magnitude in world units, fading out over its duration and with the distance from
	/// the point the camera looks at. The world camera processes them after placing the camera
	/// each frame.
	/// </summary>
	public class Shake
	{
		/// <summary>
		/// At this distance (world units) from the camera's focus a shake is felt at half strength.
		/// </summary>
		public const float FALLOFF_DISTANCE = 20f;

		private class Entry
		{
			public Vector2 Position;
			public float Magnitude;
			public float Duration;
			public float Time;
		}

		private static List<Entry> s_shakes;
		private static Vector3 s_offset;
		private static Vector3 s_shakenPosition;

		public static void Init()
		{
			s_shakes = new List<Entry>();
			s_offset = Vector3.zero;
			s_shakenPosition = Vector3.zero;
		}

		public static void Dispose()
		{
			s_shakes = null;
		}

		public static void addShake(Vector2 position, float magnitude, float duration)
		{
			if (s_shakes == null || duration <= 0f)
			{
				return;
			}
			s_shakes.Add(new Entry { Position = position, Magnitude = magnitude, Duration = duration });
		}

		/// <summary>
		/// Moves the main camera by this frame's jolt, taking back the last one when the camera has
		/// not been placed again since.
		/// </summary>
		public static void process(float time)
		{
			if (s_shakes == null || Camera.main == null)
			{
				return;
			}

			Transform camera = Camera.main.transform;
			Vector3 basePosition = camera.position;
			if (s_offset != Vector3.zero && camera.position == s_shakenPosition)
			{
				basePosition -= s_offset;
			}

			Vector2 focus = Vector2.zero;
			if (world.WorldCamera.instance != null)
			{
				Vector3 p = world.WorldCamera.instance.Position;
				focus = new Vector2(p.x, p.z);
			}

			Vector3 offset = Vector3.zero;
			for (int i = s_shakes.Count - 1; i >= 0; --i)
			{
				Entry shake = s_shakes[i];
				shake.Time += time;
				if (shake.Time >= shake.Duration)
				{
					s_shakes.RemoveAt(i);
					continue;
				}

				float fade = 1f - shake.Time / shake.Duration;
				float falloff = 1f / (1f + Vector2.Distance(shake.Position, focus) / FALLOFF_DISTANCE);
				float strength = shake.Magnitude * fade * falloff;
				offset += new Vector3(Random.Range(-strength, strength), Random.Range(-strength, strength), Random.Range(-strength, strength));
			}

			camera.position = basePosition + offset;
			s_offset = offset;
			s_shakenPosition = camera.position;
		}
	}
}
