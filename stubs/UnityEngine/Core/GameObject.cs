// Stand-in for the Unity engine: GameObject, its components, activation, look-up and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_dontDestroy;
		// A blank stand-in for a scene object, prefab or child that is not in the repository: looking up a
		// child by name makes it, and GetComponent<T>() adds a blank T.
		internal bool m_placeholder;
		// An asset (a loaded prefab): not in the scene, gets no engine messages.
		internal bool m_asset;
		Transform m_transform;

		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			m_asset = asset;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			EngineHost.Register(this);
		}

		public Transform transform
		{
			get { return m_transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return m_activeSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (m_destroyed || !m_activeSelf)
				{
					return false;
				}
				Transform parent = m_transform.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		// Old name of activeInHierarchy/SetActive.
		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value)
			{
				return;
			}
			List<GameObject> before = EngineHost.ActiveObjects(this);
			m_activeSelf = value;
			EngineHost.ApplyActivation(this, before);
		}

		public bool CompareTag(string t)
		{
			return tag == t;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform))
			{
				return m_transform;
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			m_components.Add(c);
			EngineHost.Added(c);
			return c;
		}

		public Component AddComponent(string className)
		{
			Type type = EngineHost.FindType(className);
			return type != null ? AddComponent(type) : null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
			{
				if (!c.m_destroyed && type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			// No bare Collider, which Unity cannot add: a prefab without one in its shape has none.
			if (m_placeholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Collider))
			{
				// On a placeholder object a missing concrete component is made and added on the
				// spot, so a lookup there does not return null, while Unity's GetComponent returns
				// null when the object has no such component.
				return AddComponent(type);
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_components)
			{
				if (!c.m_destroyed && c.GetType().Name == type)
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in m_components)
			{
				if (!c.m_destroyed && c is T t)
				{
					list.Add(t);
				}
			}
			return list.ToArray();
		}

		public Component[] GetComponents(Type type)
		{
			return m_components.FindAll(c => !c.m_destroyed && type.IsInstanceOfType(c)).ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T));
		}

		public Component GetComponentInChildren(Type type)
		{
			foreach (Component c in Collect(type, false))
			{
				return c;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			foreach (Component c in Collect(typeof(T), includeInactive))
			{
				list.Add((T)(object)c);
			}
			return list.ToArray();
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			return Collect(type, includeInactive).ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = m_transform; t != null; t = t.parent)
			{
				foreach (Component c in t.gameObject.m_components)
				{
					if (!c.m_destroyed && c is T found)
					{
						return found;
					}
				}
			}
			return default(T);
		}

		// Depth first, this object first; inactive objects only when asked for.
		List<Component> Collect(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInto(this, type, includeInactive, list);
			return list;
		}

		static void CollectInto(GameObject go, Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !go.activeInHierarchy)
			{
				return;
			}
			foreach (Component c in go.m_components)
			{
				if (!c.m_destroyed && type.IsInstanceOfType(c))
				{
					list.Add(c);
				}
			}
			foreach (Transform child in go.m_transform.m_children)
			{
				CollectInto(child.gameObject, type, includeInactive, list);
			}
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			EngineHost.SendMessage(this, methodName, value, options);
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			EngineHost.BroadcastMessage(this, methodName, parameter, options);
		}

		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			for (Transform t = m_transform; t != null; t = t.parent)
			{
				received |= EngineHost.Deliver(t.gameObject, methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public Camera camera
		{
			get { return GetComponent<Camera>(); }
		}

		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		public Rigidbody rigidbody
		{
			get { return GetComponent<Rigidbody>(); }
		}

		public Animation animation
		{
			get { return GetComponent<Animation>(); }
		}

		public AudioSource audio
		{
			get { return GetComponent<AudioSource>(); }
		}

		public Light light
		{
			get { return GetComponent<Light>(); }
		}

		public ParticleSystem particleSystem
		{
			get { return GetComponent<ParticleSystem>(); }
		}

		// Finds an active object by name, or by a path "A/B" from a root object. In a loaded scene, an object
		// that is not there is one the scene file would hold: a blank placeholder is made and kept.
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			foreach (GameObject go in EngineHost.LiveObjects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (slash < 0 && go.name == path)
				{
					return go;
				}
				if (slash > 0 && go.m_transform.parent == null && go.name == path.Substring(0, slash))
				{
					Transform found = go.m_transform.Find(path.Substring(slash + 1));
					if (found != null && found.gameObject.activeInHierarchy)
					{
						return found.gameObject;
					}
				}
			}
			// Unity's Find returns null when nothing matches; here the result is whatever
			// ScenePlaceholder gives for the trimmed path, which the comment above says may be a
			// newly made blank object.
			return EngineHost.ScenePlaceholder(path);
		}

		public static GameObject FindWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// Any tag string is accepted, and an unknown one just gives an empty array (and null
			// from FindWithTag), while Unity throws for a tag that is not defined in its tag list.
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in EngineHost.LiveObjects())
			{
				if (go.activeInHierarchy && go.tag == tag)
				{
					list.Add(go);
				}
			}
			return list.ToArray();
		}
	}
}
