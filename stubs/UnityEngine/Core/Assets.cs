// Stand-in for the Unity engine: art, rendering, audio, animation and device types. They keep their
// state and draw, play or call nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}
	}

	public enum FilterMode
	{
		Point,
		Bilinear,
		Trilinear
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public int anisoLevel { get; set; } = 1;
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] m_pixels;

		// For blank placeholders (Resources, asset bundles): one pixel.
		Texture2D() : this(1, 1)
		{
		}

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			m_pixels = new Color[width * height];
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
		{
		}

		// Copies from RenderTexture.active, into which the stand-in draws nothing: the pixels stay.
		public void ReadPixels(Rect source, int destX, int destY)
		{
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

		// A PNG of the pixels (8-bit RGBA, rows top first, no filtering).
		public byte[] EncodeToPNG()
		{
			byte[] raw = new byte[height * (1 + width * 4)];
			int i = 0;
			for (int y = height - 1; y >= 0; y--)
			{
				raw[i++] = 0;
				for (int x = 0; x < width; x++)
				{
					Color c = m_pixels[y * width + x];
					raw[i++] = ToByte(c.r);
					raw[i++] = ToByte(c.g);
					raw[i++] = ToByte(c.b);
					raw[i++] = ToByte(c.a);
				}
			}
			MemoryStream z = new MemoryStream();
			using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Fastest, true))
			{
				zs.Write(raw, 0, raw.Length);
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			BinaryPrimitives.WriteInt32BigEndian(header, width);
			BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
			header[8] = 8;
			header[9] = 6;
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", z.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// Takes the size of a PNG; its pixels are read when it is 8-bit RGBA without filtering (as
		// EncodeToPNG writes it), otherwise the texture is blank. False when the data is no PNG.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 33 || data[1] != 80 || data[2] != 78 || data[3] != 71)
			{
				return false;
			}
			int w = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
			int h = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
			width = w;
			height = h;
			m_pixels = new Color[w * h];
			MemoryStream idat = new MemoryStream();
			for (int p = 8; p + 8 <= data.Length;)
			{
				int len = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(p));
				if (System.Text.Encoding.ASCII.GetString(data, p + 4, 4) == "IDAT")
				{
					idat.Write(data, p + 8, len);
				}
				p += 12 + len;
			}
			if (data[24] != 8 || data[25] != 6)
			{
				return true;
			}
			MemoryStream raw = new MemoryStream();
			idat.Position = 0;
			using (ZLibStream zs = new ZLibStream(idat, CompressionMode.Decompress))
			{
				zs.CopyTo(raw);
			}
			byte[] b = raw.ToArray();
			for (int y = 0; y < h; y++)
			{
				int row = y * (1 + w * 4);
				if (row + w * 4 >= b.Length || b[row] != 0)
				{
					break;
				}
				for (int x = 0; x < w; x++)
				{
					int o = row + 1 + x * 4;
					m_pixels[(h - 1 - y) * w + x] = new Color(b[o] / 255f, b[o + 1] / 255f, b[o + 2] / 255f, b[o + 3] / 255f);
				}
			}
			return true;
		}

		static byte ToByte(float v)
		{
			return (byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255f);
		}

		static void WriteChunk(Stream s, string type, byte[] body)
		{
			byte[] head = new byte[8];
			BinaryPrimitives.WriteInt32BigEndian(head, body.Length);
			System.Text.Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
			s.Write(head, 0, 8);
			s.Write(body, 0, body.Length);
			uint crc = 0xFFFFFFFFu;
			for (int i = 4; i < 8 + body.Length; i++)
			{
				crc ^= i < 8 ? head[i] : body[i - 8];
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
				}
			}
			byte[] tail = new byte[4];
			BinaryPrimitives.WriteUInt32BigEndian(tail, crc ^ 0xFFFFFFFFu);
			s.Write(tail, 0, 4);
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();

		public Shader shader;

		public Color color = Color.white;
		public int renderQueue;

		public Material(Material source)
		{
			shader = source.shader;
			color = source.color;
			renderQueue = source.renderQueue;
			m_properties = new Dictionary<string, object>(source.m_properties);
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		// For blank placeholders (Resources, asset bundles): a blank shader, as every material has one.
		Material()
		{
			shader = new Shader { name = string.Empty };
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

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public void SetInt(string propertyName, int value)
		{
			m_properties[propertyName] = (float)value;
		}

		// The stand-in has no shaders: a material has the properties that were set on it.
		public bool HasProperty(string propertyName)
		{
			return m_properties.ContainsKey(propertyName);
		}

		public void SetColor(string propertyName, Color value)
		{
			m_properties[propertyName] = value;
		}

		public Color GetColor(string propertyName)
		{
			object v;
			return m_properties.TryGetValue(propertyName, out v) && v is Color c ? c : default(Color);
		}

		public void SetTexture(string propertyName, Texture value)
		{
			m_properties[propertyName] = value;
		}

		public Texture GetTexture(string propertyName)
		{
			object v;
			return m_properties.TryGetValue(propertyName, out v) ? v as Texture : null;
		}

		public void SetVector(string propertyName, Vector4 value)
		{
			m_properties[propertyName] = value;
		}

		public void SetMatrix(string propertyName, Matrix4x4 value)
		{
			m_properties[propertyName] = value;
		}

		// Nothing is drawn: the pass is always there to set.
		public bool SetPass(int pass)
		{
			return true;
		}

		internal override Object CloneAsset()
		{
			return new Material(this) { name = name };
		}
	}

	public enum MeshTopology
	{
		Triangles,
		Quads,
		Lines,
		LineStrip,
		Points
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Vector2[] uv1 = new Vector2[0];
		public Vector2[] uv2 = new Vector2[0];
		public Vector3[] normals = new Vector3[0];
		public Color[] colors = new Color[0];
		int[] m_indices = new int[0];
		MeshTopology m_topology;

		public void Clear()
		{
			vertices = new Vector3[0];
			uv = new Vector2[0];
			uv1 = new Vector2[0];
			colors = new Color[0];
			m_indices = new int[0];
		}

		public void MarkDynamic()
		{
		}

		// The stand-in keeps one submesh.
		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			m_indices = (int[])indices.Clone();
			m_topology = topology;
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			SetIndices(triangles, MeshTopology.Triangles, submesh);
		}

		public int[] GetIndices(int submesh)
		{
			return (int[])m_indices.Clone();
		}

		public int[] triangles
		{
			get { return m_topology == MeshTopology.Triangles ? GetIndices(0) : new int[0]; }
			set { SetTriangles(value, 0); }
		}

		// Appends each instance's mesh, moved by its matrix, into this one (one submesh).
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes)
		{
			List<Vector3> verts = new List<Vector3>();
			List<Vector3> norms = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			List<int> indices = new List<int>();
			foreach (CombineInstance ci in combine)
			{
				if (ci.mesh == null)
				{
					continue;
				}
				int offset = verts.Count;
				foreach (Vector3 v in ci.mesh.vertices)
				{
					verts.Add(ci.transform.MultiplyPoint3x4(v));
				}
				foreach (Vector3 n in ci.mesh.normals)
				{
					norms.Add(ci.transform.MultiplyVector(n).normalized);
				}
				uvs.AddRange(ci.mesh.uv);
				foreach (int i in ci.mesh.GetIndices(ci.subMeshIndex))
				{
					indices.Add(i + offset);
				}
			}
			Clear();
			vertices = verts.ToArray();
			normals = norms.ToArray();
			uv = uvs.ToArray();
			SetTriangles(indices.ToArray(), 0);
		}

		// Nothing is uploaded; the data stays readable either way.
		public void UploadMeshData(bool markNoLogerReadable)
		{
		}
	}

	public class AudioClip : Object
	{
		public float length { get; set; }
	}

	// A downloaded asset bundle. The bundles are not in the repository: each is a blank placeholder that
	// holds every name asked of it, as a blank object of the type asked (a prefab object when none is given).
	public class AssetBundle : Object
	{
		readonly Dictionary<string, Object> m_objects = new Dictionary<string, Object>();
		bool m_unloaded;

		public bool Contains(string name)
		{
			return !m_unloaded;
		}

		public Object Load(string name)
		{
			return Load(name, typeof(Object));
		}

		public Object Load(string name, Type type)
		{
			if (m_unloaded)
			{
				return null;
			}
			string key = type.FullName + ":" + name;
			Object asset;
			if (!m_objects.TryGetValue(key, out asset))
			{
				asset = Resources.Placeholder(name, type);
				if (asset != null)
				{
					asset.name = System.IO.Path.GetFileName(name);
				}
				m_objects[key] = asset;
			}
			return asset;
		}

		// The objects already loaded stay alive either way; the bundle answers nothing afterwards.
		public void Unload(bool unloadAllLoadedObjects)
		{
			m_objects.Clear();
			m_unloaded = true;
		}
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
					m_material = new Material(new Shader { name = string.Empty }) { name = name };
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

		// The stand-in's renderers have one material.
		public Material[] materials
		{
			get { return new Material[] { material }; }
			set { m_material = value.Length > 0 ? value[0] : null; }
		}

		// The world box of the object's mesh, or a point at the object when it has none.
		public Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				Mesh mesh = filter != null ? (filter.sharedMesh ?? filter.mesh) : null;
				if (mesh == null || mesh.vertices.Length == 0)
				{
					return new Bounds(transform.position, Vector3.zero);
				}
				Bounds b = new Bounds(transform.TransformPoint(mesh.vertices[0]), Vector3.zero);
				foreach (Vector3 v in mesh.vertices)
				{
					b.Encapsulate(transform.TransformPoint(v));
				}
				return b;
			}
		}
	}

	public class TrailRenderer : Renderer
	{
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

		// The world box of the collider: a box or capsule's own size, scaled, around the object.
		public Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				Vector3 size = Vector3.zero;
				Vector3 center = Vector3.zero;
				if (this is BoxCollider box)
				{
					size = box.size;
					center = box.center;
				}
				else if (this is CapsuleCollider cap)
				{
					size = new Vector3(cap.radius * 2f, cap.height, cap.radius * 2f);
					center = cap.center;
				}
				return new Bounds(transform.TransformPoint(center), new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)));
			}
		}
	}

	// No physics runs: a body keeps its settings, and has nothing to stop when put to sleep.
	public class Rigidbody : Component
	{
		public bool useGravity = true;
		public bool isKinematic;

		public void Sleep()
		{
		}
	}

	public enum LightType
	{
		Spot,
		Directional,
		Point,
		Area
	}

	public class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public int cullingMask = -1;

		// The active lights of that type whose culling mask takes in the layer.
		public static Light[] GetLights(LightType type, int layer)
		{
			var lights = new List<Light>();
			foreach (Light light in FindObjectsOfType(typeof(Light)))
			{
				if (light.type == type && (light.cullingMask & (1 << layer)) != 0)
				{
					lights.Add(light);
				}
			}
			return lights.ToArray();
		}
	}

	// Plays nothing: a sound counts as playing from Play until its clip's length has passed (or Stop,
	// or forever when it loops).
	public class AudioSource : Behaviour
	{
		float m_startTime = -1f;

		public AudioClip clip;
		public bool loop;
		public float volume = 1f;
		public float pitch = 1f;
		public float panLevel = 1f;

		public bool isPlaying
		{
			get { return m_startTime >= 0f && (loop || (clip != null && Time.time - m_startTime < clip.length)); }
		}

		public void Play()
		{
			m_startTime = Time.time;
		}

		public void Stop()
		{
			m_startTime = -1f;
		}
	}

	public static class AudioListener
	{
		public static float volume = 1f;
	}

	public class AudioLowPassFilter : Behaviour
	{
		public float cutoffFrequency = 5000f;
	}

	public class ParticleSystem : Component
	{
		public float startSize = 1f;
		public float startLifetime = 5f;
		public bool enableEmission = true;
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

		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public RenderTexture targetTexture;
		// The normalized viewport rect.
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		// A perspective projection (OpenGL's form) from the field of view, aspect and clip planes.
		public Matrix4x4 projectionMatrix
		{
			get
			{
				float f = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
				float n = nearClipPlane, fa = farClipPlane;
				Matrix4x4 m = new Matrix4x4();
				m[0, 0] = f / aspect;
				m[1, 1] = f;
				m[2, 2] = (fa + n) / (n - fa);
				m[2, 3] = 2f * fa * n / (n - fa);
				m[3, 2] = -1f;
				return m;
			}
		}

		public float aspect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width * rect.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height * rect.height;
				return h > 0f ? w / h : 1f;
			}
		}

		// Nothing is drawn.
		public void Render()
		{
		}

		// A perspective projection from the camera's transform: x and y in 0..1 across the view, z the
		// distance in front of the camera.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = transform.InverseTransformPoint(position);
			float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			if (Mathf.Abs(p.z) < 1e-6f)
			{
				return new Vector3(0.5f, 0.5f, p.z);
			}
			return new Vector3(0.5f + p.x / (p.z * t * aspect) * 0.5f, 0.5f + p.y / (p.z * t) * 0.5f, p.z);
		}

		// The inverse of ScreenPointToRay: pixels on the screen, z the distance in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(Screen.width * (rect.x + v.x * rect.width), Screen.height * (rect.y + v.y * rect.height), v.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			float w = Screen.width * rect.width;
			float h = Screen.height * rect.height;
			float vx = (position.x - Screen.width * rect.x) / w;
			float vy = (position.y - Screen.height * rect.y) / h;
			float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			Vector3 dir = new Vector3((vx - 0.5f) * 2f * t * aspect, (vy - 0.5f) * 2f * t, 1f);
			return new Ray(transform.position, transform.TransformDirection(dir));
		}
	}

	public class AnimationClip : Object
	{
		public float length { get; set; }
	}

	public class AnimationState
	{
		// As Unity's tracked references, a state tests true where it is there.
		public static implicit operator bool(AnimationState state)
		{
			return state != null;
		}

		public float length
		{
			get { return clip != null ? clip.length : 0f; }
		}

		public string name;
		public AnimationClip clip;
		public float time;
		public float speed = 1f;
		public int layer;
		public bool enabled;
	}

	// Keeps the state it was told to play; nothing is animated.
	public class Animator : Behaviour
	{
		public string CurrentState;

		public void Play(string stateName)
		{
			CurrentState = stateName;
		}
	}

	// Keeps its clips and which one plays; nothing is animated.
	public class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> m_states = new List<AnimationState>();

		public AnimationClip clip;
		public bool playAutomatically = true;

		public bool isPlaying
		{
			get { return m_states.Exists(s => s.enabled); }
		}

		// On a placeholder (art not in the repository) a clip that the code names is a blank one, as if
		// the prefab had it.
		public AnimationState this[string name]
		{
			get
			{
				AnimationState state = m_states.Find(s => s.name == name);
				if (state == null && gameObject.m_placeholder)
				{
					AddClip(new AnimationClip { name = name }, name);
					state = m_states.Find(s => s.name == name);
				}
				return state;
			}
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

		// Nothing blends: the clip plays at once.
		public void CrossFade(string animation)
		{
			Play(animation);
		}

		public void CrossFade(string animation, float fadeLength)
		{
			Play(animation);
		}

		// The clip plays after the one playing now; here, where clips take no time, at once.
		public AnimationState PlayQueued(string animation)
		{
			return Play(animation) ? this[animation] : null;
		}

		// The clip plays at once (the stand-in does not queue); the state that plays is returned.
		public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue)
		{
			return Play(animation) ? this[animation] : null;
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

		public void Stop(string name)
		{
			AnimationState state = this[name];
			if (state != null)
			{
				state.enabled = false;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return m_states.ToArray().GetEnumerator();
		}
	}

	// On this stand-in device no Java class is there but Unity's own player, whose current activity is
	// an object too: calls answer null or the default, as the code allows.
	public class AndroidJavaObject : IDisposable
	{
		readonly string m_className;

		public AndroidJavaObject(string className, params object[] args)
		{
			m_className = className;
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
			if (m_className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity" && typeof(T) == typeof(AndroidJavaObject))
			{
				return (T)(object)new AndroidJavaObject("android.app.Activity");
			}
			return default(T);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return default(T);
		}

		// A plug-in's call is logged, as the device's log shows it (the notifications that the game
		// schedules and cancels).
		public void CallStatic(string methodName, params object[] args)
		{
			Debug.Log("[Device] " + m_className + "." + methodName + "(" + string.Join(", ", args) + ")");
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
