// Stand-in for the Unity engine: art, rendering, audio, animation and device types. They keep their
// state and draw, play or call nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] m_pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			m_pixels = new Color[width * height];
		}

		public Color[] GetPixels()
		{
			return (Color[])m_pixels.Clone();
		}

		public void SetPixels(Color[] colors)
		{
			m_pixels = (Color[])colors.Clone();
		}

		public Color GetPixel(int x, int y)
		{
			return m_pixels[y * width + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			m_pixels[y * width + x] = color;
		}

		public void Apply()
		{
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();

		public Shader shader;

		public Material(Material source)
		{
			shader = source.shader;
			m_properties = new Dictionary<string, object>(source.m_properties);
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public void SetFloat(string propertyName, float value)
		{
			m_properties[propertyName] = value;
		}

		public float GetFloat(string propertyName)
		{
			object v;
			return m_properties.TryGetValue(propertyName, out v) && v is float f ? f : 0f;
		}

		internal override Object CloneAsset()
		{
			return new Material(this) { name = name };
		}
	}

	public class Mesh : Object
	{
	}

	public class AudioClip : Object
	{
	}

	public class Renderer : Component
	{
		Material m_material;

		public bool enabled { get; set; } = true;

		// As in Unity, reading material gives this renderer its own copy of the shared one.
		public Material material
		{
			get
			{
				if (m_material == null)
				{
					m_material = new Material((Shader)null) { name = name };
				}
				return m_material;
			}
			set { m_material = value; }
		}

		public Material sharedMaterial
		{
			get { return material; }
			set { m_material = value; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
		public Mesh sharedMesh { get; set; }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class Rigidbody : Component
	{
	}

	public class Light : Behaviour
	{
	}

	public class AudioSource : Behaviour
	{
	}

	public class ParticleSystem : Component
	{
	}

	public class Camera : Behaviour
	{
		// The first enabled camera tagged MainCamera, as in Unity.
		public static Camera main
		{
			get
			{
				foreach (GameObject go in EngineHost.LiveObjects())
				{
					if (go.activeInHierarchy && go.tag == "MainCamera")
					{
						Camera cam = go.GetComponent<Camera>();
						if (cam != null && cam.enabled)
						{
							return cam;
						}
					}
				}
				return null;
			}
		}
	}

	public class AnimationClip : Object
	{
		public float length { get; set; }
	}

	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public float time;
		public float speed = 1f;
		public int layer;
		public bool enabled;
	}

	// Keeps its clips and which one plays; nothing is animated.
	public class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> m_states = new List<AnimationState>();

		public AnimationClip clip;

		public AnimationState this[string name]
		{
			get { return m_states.Find(s => s.name == name); }
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			m_states.RemoveAll(s => s.name == newName);
			m_states.Add(new AnimationState { name = newName, clip = clip });
		}

		public bool Play()
		{
			return clip != null && Play(clip.name);
		}

		public bool Play(string animation)
		{
			AnimationState state = this[animation];
			if (state == null)
			{
				return false;
			}
			foreach (AnimationState s in m_states)
			{
				s.enabled = s == state;
			}
			state.time = 0f;
			return true;
		}

		public bool IsPlaying(string name)
		{
			AnimationState state = this[name];
			return state != null && state.enabled;
		}

		public void Stop()
		{
			m_states.ForEach(s => s.enabled = false);
		}

		public IEnumerator GetEnumerator()
		{
			return m_states.ToArray().GetEnumerator();
		}
	}

	// On this stand-in device no Java class is there: calls answer null or the default, as the code allows.
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args)
		{
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return default(T);
		}

		public void Call(string methodName, params object[] args)
		{
		}

		public T Get<T>(string fieldName)
		{
			return default(T);
		}

		public T GetStatic<T>(string fieldName)
		{
			return default(T);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return default(T);
		}

		public void CallStatic(string methodName, params object[] args)
		{
		}

		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
