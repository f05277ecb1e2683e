// Stand-in for the Unity engine: the player loop, scenes, messages by reflection, Destroy and Instantiate.
// Not part of Unity's API: the host program (host/) and the tests drive the engine through this class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class EngineHost
	{
		// Game time advances by this fixed step each frame, so runs repeat.
		public const float FrameStep = 0.05f;

		static readonly List<GameObject> s_objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
		static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
		internal static readonly List<Task> s_inFlight = new List<Task>();
		static string s_pendingScene;
		static bool s_pendingAdditive;
		static AsyncOperation s_pendingOperation;

		public static string CurrentScene { get; private set; }

		public static Exception LastException { get; private set; }

		public static void RegisterScene(string name, Action build)
		{
			s_scenes[name] = build;
		}

		public static bool HasScene(string name)
		{
			return s_scenes.ContainsKey(name);
		}

		// Loads a scene now: the previous scene's objects go, except those kept with DontDestroyOnLoad.
		public static void LoadScene(string name, bool additive = false)
		{
			Action build;
			if (!s_scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			if (CurrentScene == null)
			{
				// The app's launch: the link it is opened with (the setting GAME_OPEN_URL) is kept
				// under "url", as the device keeps it.
				string link = Environment.GetEnvironmentVariable("GAME_OPEN_URL");
				if (!string.IsNullOrEmpty(link))
				{
					PlayerPrefs.SetString("url", link);
				}
			}
			if (!additive)
			{
				foreach (GameObject go in s_objects.ToArray())
				{
					if (go.transform.parent == null && !go.m_dontDestroy)
					{
						DestroyNow(go);
					}
				}
				CurrentScene = name;
				Time.timeSinceLevelLoad = 0f;
			}
			build();
		}

		internal static void RequestLoad(string name, bool additive, AsyncOperation operation)
		{
			s_pendingScene = name;
			s_pendingAdditive = additive;
			s_pendingOperation = operation;
		}

		// Runs one frame: Start, Update, due invokes, coroutines, LateUpdate, then the destroys and the
		// scene load asked for during the frame.
		public static void RunFrame()
		{
			WaitForRequests();
			Time.Advance(FrameStep);
			// This loop sends no FixedUpdate or OnGUI messages, unlike Unity's player loop, which
			// calls both every frame.
			MonoBehaviour[] list = s_behaviours.ToArray();
			foreach (MonoBehaviour mb in list)
			{
				if (Eligible(mb) && !mb.m_started)
				{
					mb.m_started = true;
					IEnumerator routine = Call(mb, "Start", null, true) as IEnumerator;
					if (routine != null)
					{
						mb.StartCoroutine(routine);
					}
				}
			}
			foreach (MonoBehaviour mb in list)
			{
				if (Eligible(mb) && mb.m_started)
				{
					Call(mb, "Update", null, true);
				}
			}
			foreach (MonoBehaviour mb in list)
			{
				foreach (MonoBehaviour.InvokeEntry entry in mb.m_invokes.ToArray())
				{
					if (!mb.m_destroyed && entry.time <= Time.time && mb.m_invokes.Contains(entry))
					{
						if (entry.repeat >= 0f)
						{
							entry.time += Math.Max(entry.repeat, FrameStep);
						}
						else
						{
							mb.m_invokes.Remove(entry);
						}
						Call(mb, entry.method, null, false);
					}
				}
			}
			foreach (MonoBehaviour mb in list)
			{
				foreach (Coroutine co in mb.m_coroutines.ToArray())
				{
					if (!co.m_done && co.Ready())
					{
						co.Step();
					}
				}
			}
			foreach (MonoBehaviour mb in list)
			{
				if (Eligible(mb) && mb.m_started)
				{
					Call(mb, "LateUpdate", null, true);
				}
			}
			foreach (KeyValuePair<Object, float> entry in s_destroyQueue.ToArray())
			{
				if (entry.Value <= Time.time)
				{
					s_destroyQueue.Remove(entry);
					DestroyNow(entry.Key);
				}
			}
			if (s_pendingScene != null)
			{
				string scene = s_pendingScene;
				AsyncOperation operation = s_pendingOperation;
				s_pendingScene = null;
				s_pendingOperation = null;
				LoadScene(scene, s_pendingAdditive);
				if (operation != null)
				{
					operation.m_done = true;
				}
			}
		}

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count; i++)
			{
				RunFrame();
			}
		}

		// While a request is in flight, a frame lasts at least its step in real time, so that game-time
		// timeouts are not reached before a real server can answer.
		static void WaitForRequests()
		{
			s_inFlight.RemoveAll(t => t.IsCompleted);
			if (s_inFlight.Count > 0)
			{
				Task.WhenAny(s_inFlight).Wait(TimeSpan.FromSeconds(FrameStep));
			}
		}

		// Ends the run: every object goes, the scenes and the clock are reset.
		public static void Reset()
		{
			foreach (GameObject go in s_objects.ToArray())
			{
				if (go.transform.parent == null)
				{
					DestroyNow(go);
				}
			}
			s_objects.Clear();
			s_behaviours.Clear();
			s_destroyQueue.Clear();
			s_scenes.Clear();
			s_inFlight.Clear();
			s_pendingScene = null;
			CurrentScene = null;
			LastException = null;
			Resources.ClearCache();
			Time.Reset();
			Input.Reset();
		}

		static bool Eligible(MonoBehaviour mb)
		{
			return !mb.m_destroyed && mb.m_enabled && mb.m_awoken && mb.m_gameObject.activeInHierarchy;
		}

		internal static void Register(GameObject go)
		{
			if (!go.m_asset)
			{
				s_objects.Add(go);
			}
		}

		internal static List<GameObject> LiveObjects()
		{
			return s_objects.FindAll(go => !go.m_destroyed);
		}

		internal static Type FindType(string name)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(name);
				if (type != null)
				{
					return type;
				}
			}
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type type in types)
				{
					if (type != null && type.Name == name)
					{
						return type;
					}
				}
			}
			return null;
		}

		// ---- lifecycle ----

		internal static void Added(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || c.m_gameObject.m_asset)
			{
				return;
			}
			s_behaviours.Add(mb);
			if (c.m_gameObject.activeInHierarchy)
			{
				Wake(mb);
			}
		}

		static void Wake(MonoBehaviour mb)
		{
			if (!mb.m_awoken)
			{
				mb.m_awoken = true;
				Call(mb, "Awake", null, true);
			}
			if (mb.m_enabled && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy)
			{
				Call(mb, "OnEnable", null, true);
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || mb.m_gameObject == null || mb.m_gameObject.m_asset || !mb.m_gameObject.activeInHierarchy)
			{
				return;
			}
			if (mb.m_enabled)
			{
				Wake(mb);
			}
			else if (mb.m_awoken)
			{
				Call(mb, "OnDisable", null, true);
			}
		}

		static void Subtree(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go.transform.m_children)
			{
				Subtree(child.gameObject, list);
			}
		}

		internal static List<GameObject> ActiveObjects(GameObject root)
		{
			List<GameObject> all = new List<GameObject>();
			Subtree(root, all);
			return all.FindAll(go => go.activeInHierarchy);
		}

		// Sends Awake/OnEnable to what became active under root, OnDisable to what stopped being active.
		internal static void ApplyActivation(GameObject root, List<GameObject> before)
		{
			if (root.m_asset)
			{
				return;
			}
			List<GameObject> all = new List<GameObject>();
			Subtree(root, all);
			foreach (GameObject go in all)
			{
				bool was = before.Contains(go);
				bool now = go.activeInHierarchy;
				if (was == now)
				{
					continue;
				}
				foreach (Component c in go.m_components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || mb.m_destroyed)
					{
						continue;
					}
					if (now)
					{
						Wake(mb);
					}
					else
					{
						if (mb.m_enabled && mb.m_awoken)
						{
							Call(mb, "OnDisable", null, true);
						}
						mb.StopAllCoroutines();
					}
				}
			}
		}

		internal static void QueueDestroy(Object obj, float time)
		{
			s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, time));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_destroyed)
			{
				return;
			}
			GameObject go = obj as GameObject;
			if (go != null)
			{
				List<GameObject> all = new List<GameObject>();
				Subtree(go, all);
				// As in Unity, the components of the objects going are all still there while each one's
				// OnDestroy runs; they are gone after.
				foreach (GameObject g in all)
				{
					bool active = g.activeInHierarchy;
					foreach (Component c in g.m_components.ToArray())
					{
						DestroyComponent(c, active, false);
					}
				}
				foreach (GameObject g in all)
				{
					foreach (Component c in g.m_components)
					{
						c.m_destroyed = true;
					}
					g.m_destroyed = true;
					s_objects.Remove(g);
				}
				if (go.transform.m_parent != null)
				{
					go.transform.m_parent.m_children.Remove(go.transform);
				}
				return;
			}
			Component component = obj as Component;
			if (component != null && !(component is Transform))
			{
				DestroyComponent(component, component.m_gameObject.activeInHierarchy);
				component.m_gameObject.m_components.Remove(component);
				return;
			}
			obj.m_destroyed = true;
		}

		static void DestroyComponent(Component c, bool active, bool mark = true)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && !mb.m_destroyed)
			{
				if (active && mb.m_enabled && mb.m_awoken)
				{
					Call(mb, "OnDisable", null, true);
				}
				if (mb.m_awoken)
				{
					Call(mb, "OnDestroy", null, true);
				}
				mb.StopAllCoroutines();
				mb.m_invokes.Clear();
				s_behaviours.Remove(mb);
			}
			c.m_destroyed |= mark;
		}

		// ---- placeholders ----

		// An object of the loaded scene that is looked up and not there: the scene file would hold it.
		internal static GameObject ScenePlaceholder(string path)
		{
			if (CurrentScene == null)
			{
				return null;
			}
			string[] parts = path.Split('/');
			foreach (GameObject go in s_objects)
			{
				if (!go.m_destroyed && go.name == parts[parts.Length - 1])
				{
					// It is in the scene but not active: Find does not see it.
					return null;
				}
			}
			GameObject root = null;
			foreach (GameObject go in s_objects)
			{
				if (!go.m_destroyed && go.transform.parent == null && go.name == parts[0])
				{
					root = go;
				}
			}
			if (root == null)
			{
				root = new GameObject(parts[0]);
				root.m_placeholder = true;
			}
			Transform t = root.transform;
			for (int i = 1; i < parts.Length; i++)
			{
				Transform next = t.Find(parts[i]);
				t = next ?? MakePlaceholder(parts[i], t).transform;
			}
			return t.gameObject;
		}

		internal static GameObject MakePlaceholder(string name, Transform parent)
		{
			GameObject go = new GameObject(name, parent != null && parent.gameObject.m_asset);
			go.m_placeholder = true;
			if (parent != null)
			{
				go.transform.m_parent = parent;
				parent.m_children.Add(go.transform);
			}
			return go;
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original, Transform parent)
		{
			GameObject go = original as GameObject;
			Component component = original as Component;
			if (go == null && component == null)
			{
				return original.CloneAsset();
			}
			GameObject source = go ?? component.m_gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CloneTree(source, parent, map, true);
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields(pair.Key, pair.Value, map);
				}
			}
			List<GameObject> all = new List<GameObject>();
			Subtree(copy, all);
			foreach (GameObject g in all)
			{
				if (g.activeInHierarchy)
				{
					foreach (Component c in g.m_components.ToArray())
					{
						if (c is MonoBehaviour mb && !mb.m_destroyed)
						{
							Wake(mb);
						}
					}
				}
			}
			return go != null ? (Object)copy : (Object)map[component];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, bool root)
		{
			GameObject copy = new GameObject(root ? source.name + "(Clone)" : source.name, false);
			copy.m_activeSelf = source.m_activeSelf;
			copy.m_placeholder = source.m_placeholder;
			copy.tag = source.tag;
			copy.layer = source.layer;
			Transform t = copy.transform;
			t.localPosition = source.transform.localPosition;
			t.localRotation = source.transform.localRotation;
			t.localScale = source.transform.localScale;
			if (parent != null)
			{
				t.m_parent = parent;
				parent.m_children.Add(t);
			}
			map[source] = copy;
			map[source.transform] = t;
			foreach (Component c in source.m_components)
			{
				if (c is Transform || c.m_destroyed)
				{
					continue;
				}
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.m_gameObject = copy;
				if (c is Behaviour b)
				{
					((Behaviour)cc).m_enabled = b.m_enabled;
				}
				else if (c is Collider collider)
				{
					((Collider)cc).enabled = collider.enabled;
				}
				else if (c is Renderer renderer)
				{
					((Renderer)cc).enabled = renderer.enabled;
				}
				copy.m_components.Add(cc);
				if (cc is MonoBehaviour mb)
				{
					s_behaviours.Add(mb);
				}
				map[c] = cc;
			}
			foreach (Transform child in source.transform.m_children)
			{
				CloneTree(child.gameObject, t, map, false);
			}
			return copy;
		}

		// Copies the serialized fields (public or [SerializeField]), pointing references inside the copied
		// tree at their copies, as Unity's Instantiate does.
		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
					{
						continue;
					}
					f.SetValue(to, Remap(f.GetValue(from), map));
				}
			}
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			Object obj = value as Object;
			if (!ReferenceEquals(obj, null))
			{
				Object mapped;
				return map.TryGetValue(obj, out mapped) ? mapped : value;
			}
			Array array = value as Array;
			if (array != null)
			{
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++)
				{
					copy.SetValue(Remap(copy.GetValue(i), map), i);
				}
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list)
				{
					copy.Add(Remap(item, map));
				}
				return copy;
			}
			Type type = value != null ? value.GetType() : null;
			if (type != null && type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly)
			{
				// A serializable plain object is copied with its fields, as Unity's serialization does.
				object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
				CopyFields(value, copy, map);
				return copy;
			}
			return value;
		}

		// ---- messages ----

		internal static void SendMessage(GameObject go, string methodName, object value, SendMessageOptions options)
		{
			if (!Deliver(go, methodName, value) && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		internal static void BroadcastMessage(GameObject go, string methodName, object value, SendMessageOptions options)
		{
			List<GameObject> all = new List<GameObject>();
			Subtree(go, all);
			bool received = false;
			foreach (GameObject g in all)
			{
				received |= Deliver(g, methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
			}
		}

		// Calls the method on every behaviour of an active object; tells whether any had it.
		internal static bool Deliver(GameObject go, string methodName, object value)
		{
			if (go.m_destroyed || !go.activeInHierarchy)
			{
				return false;
			}
			bool received = false;
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.m_destroyed && FindMethod(mb.GetType(), methodName, value) != null)
				{
					received = true;
					Call(mb, methodName, value, true);
				}
			}
			return received;
		}

		// Calls a message method by name (private ones too, declared anywhere up the class chain), with the
		// value as its argument when it takes one. An exception is logged, as the engine does, and the run
		// goes on.
		internal static object Call(MonoBehaviour target, string methodName, object value, bool allowMissing)
		{
			MethodInfo method = FindMethod(target.GetType(), methodName, value);
			if (method == null)
			{
				if (!allowMissing)
				{
					Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + methodName + " couldn't be called.");
				}
				return null;
			}
			try
			{
				object[] args = method.GetParameters().Length == 1 ? new object[] { value } : null;
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				LastException = e.InnerException;
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		static MethodInfo FindMethod(Type type, string name, object value)
		{
			string key = type.AssemblyQualifiedName + ":" + name + ":" + (value == null ? "" : value.GetType().FullName);
			MethodInfo found;
			if (s_methods.TryGetValue(key, out found))
			{
				return found;
			}
			MethodInfo none = null;
			MethodInfo one = null;
			for (Type t = type; t != null && (none == null || one == null); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition)
					{
						continue;
					}
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0 && none == null)
					{
						none = m;
					}
					else if (ps.Length == 1 && one == null && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
					{
						one = m;
					}
				}
			}
			found = value != null ? (one ?? none) : (none ?? one);
			s_methods[key] = found;
			return found;
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;

		public WaitForSeconds(float seconds)
		{
			m_seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_done;

		public bool isDone
		{
			get { return m_done; }
		}

		public float progress
		{
			// Progress is only 0 or 1 here. It becomes 1 once RunFrame performs the load at the
			// end of the frame that asked for it. Unity also reports values in between while
			// loading.
			get { return m_done ? 1f : 0f; }
		}

		/// <summary>
		/// This stub stores the value but never reads it, so false does not hold the load back. In
		/// Unity, false stops the load at 0.9 progress until it is set back to true.
		/// </summary>
		public bool allowSceneActivation { get; set; } = true;
	}

	// A running coroutine: a stack of enumerators, resumed by the player loop once what it waits for is done.
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		internal readonly IEnumerator m_root;
		readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		object m_wait;
		float m_resumeAt;
		int m_frame;
		internal bool m_done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_owner = owner;
			m_root = routine;
			m_stack.Push(routine);
		}

		internal bool Ready()
		{
			if (m_wait is WaitForSeconds)
			{
				return Time.time >= m_resumeAt;
			}
			if (m_wait is Coroutine co)
			{
				return co.m_done;
			}
			if (m_wait is AsyncOperation op)
			{
				return op.isDone;
			}
			if (m_wait is WWW www)
			{
				return www.isDone;
			}
			// In this stub any other yield, including WaitForEndOfFrame and WaitForFixedUpdate,
			// resumes in a later frame. Unity resumes WaitForEndOfFrame at the end of the same
			// frame and WaitForFixedUpdate after the next fixed update.
			return Time.frameCount > m_frame;
		}

		internal void Step()
		{
			while (!m_done)
			{
				IEnumerator top = m_stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop();
					return;
				}
				if (!more)
				{
					m_stack.Pop();
					if (m_stack.Count == 0)
					{
						Stop();
						return;
					}
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					m_stack.Push(nested);
					continue;
				}
				m_wait = current;
				m_frame = Time.frameCount;
				if (current is WaitForSeconds wait)
				{
					m_resumeAt = Time.time + wait.m_seconds;
				}
				return;
			}
		}

		internal void Stop()
		{
			m_done = true;
			m_owner.m_coroutines.Remove(this);
		}
	}
}
