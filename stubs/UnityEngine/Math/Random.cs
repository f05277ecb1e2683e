// Stand-in for the Unity engine: Random, on System.Random with a fixed default seed so runs repeat.
namespace UnityEngine
{
	public static class Random
	{
		const int DefaultSeed = 0;
		static int s_Seed = DefaultSeed;
		static System.Random s_Rng = new System.Random(DefaultSeed);

		public static int seed { get => s_Seed; set { s_Seed = value; s_Rng = new System.Random(value); } }

		public static float value => (float)s_Rng.NextDouble();

		public static float Range(float min, float max) => min + (max - min) * value;

		// Max is excluded; if max < min the result lies in (max, min], as in Unity.
		public static int Range(int min, int max)
		{
			if (min < max) return (int)(min + s_Rng.NextInt64((long)max - min));
			if (min > max) return (int)(min - s_Rng.NextInt64((long)min - max));
			return min;
		}

		public static Vector2 insideUnitCircle
		{
			get { float angle = value * 2f * Mathf.PI, r = Mathf.Sqrt(value); return new Vector2(r * Mathf.Cos(angle), r * Mathf.Sin(angle)); }
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = value * 2f - 1f, angle = value * 2f * Mathf.PI, r = Mathf.Sqrt(Mathf.Max(0f, 1f - z * z));
				return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
			}
		}

		public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);
	}
}
