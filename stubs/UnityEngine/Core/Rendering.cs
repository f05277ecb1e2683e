// Stand-in for the Unity engine: render targets, immediate-mode drawing, mesh combining and animation
// curves. Nothing is drawn; targets and curves keep their state, and curves evaluate for real.
using System;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Color = 2,
		Depth = 3,
		Nothing = 4
	}

	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1
	}

	public enum TextureWrapMode
	{
		Repeat,
		Clamp
	}

	public class RenderTexture : Texture
	{
		// The target that ReadPixels reads from.
		public static RenderTexture active;

		public int depth;
		public RenderTextureFormat format;
		public bool useMipMap;
		public bool generateMips = true;
		bool m_created;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
			this.format = format;
		}

		public bool IsCreated()
		{
			return m_created;
		}

		public bool Create()
		{
			m_created = true;
			return true;
		}

		public void Release()
		{
			m_created = false;
		}

		public void DiscardContents()
		{
		}
	}

	// Immediate-mode drawing: nothing is drawn.
	public static class GL
	{
		public const int LINES = 1;
		public const int QUADS = 7;

		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadProjectionMatrix(Matrix4x4 mat) { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void TexCoord2(float x, float y) { }
		public static void Vertex3(float x, float y, float z) { }
	}

	public static class Graphics
	{
		// Nothing is drawn into the target.
		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
		}
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
		public Matrix4x4 transform;
	}

	public enum QueueMode
	{
		CompleteOthers = 0,
		PlayNow = 2
	}

	public struct Keyframe
	{
		public float time;
		public float value;

		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
		}
	}

	// Evaluates linearly between its keys (Unity's curves are smooth; the end points are the same).
	public class AnimationCurve
	{
		public Keyframe[] keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public float Evaluate(float time)
		{
			if (keys.Length == 0)
			{
				return 0f;
			}
			if (time <= keys[0].time)
			{
				return keys[0].value;
			}
			for (int i = 1; i < keys.Length; i++)
			{
				if (time <= keys[i].time)
				{
					float t = (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
					return Mathf.Lerp(keys[i - 1].value, keys[i].value, t);
				}
			}
			return keys[keys.Length - 1].value;
		}
	}

	// Unity's immediate-mode GUI (OnGUI). Nothing is drawn and no pointer reaches it, so no button
	// is ever clicked.
	public static class GUI
	{
		public static Color color = Color.white;

		public static bool Button(Rect position, string text)
		{
			return false;
		}
	}
}
