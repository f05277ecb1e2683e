// Stand-in for the Unity engine: Time, Debug, Application, Screen, PlayerPrefs, Resources, SystemInfo, Caching.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeSinceLevelLoad { get; internal set; }
		public static float fixedTime { get { return time; } }
		public static float fixedDeltaTime { get; set; } = EngineHost.FrameStep;
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }

		internal static void Advance(float step)
		{
			unscaledDeltaTime = step;
			deltaTime = step * timeScale;
			time += deltaTime;
			timeSinceLevelLoad += deltaTime;
			unscaledTime += step;
			realtimeSinceStartup += step;
			frameCount++;
		}

		internal static void Reset()
		{
			time = deltaTime = unscaledDeltaTime = unscaledTime = realtimeSinceStartup = timeSinceLevelLoad = 0f;
			timeScale = 1f;
			frameCount = 0;
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void Log(object message, Object context)
		{
			Log(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogWarning(object message, Object context)
		{
			LogWarning(message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}

		public static void LogError(object message, Object context)
		{
			LogError(message);
		}

		public static void LogException(Exception exception)
		{
			Console.WriteLine("Exception: " + exception);
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f)
		{
		}

		public static bool isDebugBuild
		{
			get { return true; }
		}
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public enum RuntimePlatform
	{
		OSXEditor,
		OSXPlayer,
		WindowsPlayer,
		WindowsEditor,
		IPhonePlayer,
		Android,
		LinuxPlayer
	}

	public static class Application
	{
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static int targetFrameRate { get; set; } = -1;

		public static string loadedLevelName
		{
			get { return EngineHost.CurrentScene; }
		}

		// The data folder: the setting GAME_DATA_DIR names it.
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
				{
					dir = Path.Combine(Path.GetTempPath(), "game-data");
				}
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static string temporaryCachePath
		{
			get
			{
				string dir = Path.Combine(persistentDataPath, "cache");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static string dataPath
		{
			get { return AppContext.BaseDirectory; }
		}

		public static void LoadLevel(string name)
		{
			EngineHost.RequestLoad(name, false, null);
		}

		public static AsyncOperation LoadLevelAsync(string name)
		{
			AsyncOperation operation = new AsyncOperation();
			EngineHost.RequestLoad(name, false, operation);
			return operation;
		}

		public static void LoadLevelAdditive(string name)
		{
			EngineHost.RequestLoad(name, true, null);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			AsyncOperation operation = new AsyncOperation();
			EngineHost.RequestLoad(name, true, operation);
			return operation;
		}

		// Opening a page is the device's work: it is only logged.
		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL " + url);
		}

		// As in Unity, every live behaviour is told OnApplicationQuit; the host goes on running frames.
		public static void Quit()
		{
			Debug.Log("Application.Quit");
			foreach (GameObject go in EngineHost.LiveObjects())
			{
				EngineHost.Deliver(go, "OnApplicationQuit", null);
			}
		}
	}

	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static float dpi { get; set; } = 320f;
		public static int sleepTimeout { get; set; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum DeviceType
	{
		Unknown,
		Handheld,
		Console,
		Desktop
	}

	public static class SystemInfo
	{
		public static string deviceModel
		{
			get { return "Stand-in device"; }
		}

		public static string deviceUniqueIdentifier
		{
			get { return "standin-" + Environment.MachineName; }
		}

		public static string operatingSystem
		{
			get { return Environment.OSVersion.ToString(); }
		}

		public static int systemMemorySize
		{
			get { return 2048; }
		}

		public static DeviceType deviceType
		{
			get { return DeviceType.Handheld; }
		}
	}

	// The asset bundle cache: the stand-in downloads no bundles into it, so it is always empty.
	public static class Caching
	{
		public static bool CleanCache()
		{
			return true;
		}
	}

	// Kept in one JSON file under the data folder.
	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> s_values;
		static string s_file;

		static Dictionary<string, JsonElement> Values
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "playerprefs.json");
				if (s_values == null || s_file != file)
				{
					s_file = file;
					s_values = File.Exists(file)
						? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file))
						: new Dictionary<string, JsonElement>();
				}
				return s_values;
			}
		}

		static void Set(string key, object value)
		{
			Values[key] = JsonSerializer.SerializeToElement(value);
			Save();
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key))
			{
				Save();
			}
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}

		public static void SetString(string key, string value)
		{
			Set(key, value);
		}

		public static void SetInt(string key, int value)
		{
			Set(key, value);
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, value);
		}

		public static string GetString(string key, string defaultValue = "")
		{
			JsonElement e;
			return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			JsonElement e;
			return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? (int)e.GetDouble() : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			JsonElement e;
			return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? (float)e.GetDouble() : defaultValue;
		}

		public static void Save()
		{
			File.WriteAllText(s_file ?? Path.Combine(Application.persistentDataPath, "playerprefs.json"), JsonSerializer.Serialize(Values));
		}
	}

	// Reads the game data in the Resources folder beside the program; a prefab or piece of art that is not
	// there as a file is a blank placeholder of the asked type.
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
		static readonly string[] s_textExtensions = { "", ".txt", ".json", ".bytes", ".xml", ".csv" };

		public static string Folder
		{
			get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
		}

		internal static void ClearCache()
		{
			s_cache.Clear();
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type type)
		{
			string key = type.FullName + ":" + path;
			Object asset;
			if (s_cache.TryGetValue(key, out asset) && asset != null)
			{
				return asset;
			}
			asset = LoadFile(path, type);
			if (asset != null)
			{
				asset.name = Path.GetFileName(path);
				s_cache[key] = asset;
			}
			return asset;
		}

		static Object LoadFile(string path, Type type)
		{
			if (type == typeof(Object) || type == typeof(TextAsset))
			{
				foreach (string ext in s_textExtensions)
				{
					string file = Path.Combine(Folder, path + ext);
					if (File.Exists(file))
					{
						return new TextAsset(File.ReadAllBytes(file));
					}
				}
				if (type == typeof(TextAsset))
				{
					return null;
				}
			}
			return Placeholder(path, type);
		}

		// A blank placeholder of the type asked for: a prefab object when no narrower type is given.
		internal static Object Placeholder(string path, Type type)
		{
			if (type == typeof(Object) || type == typeof(GameObject))
			{
				GameObject prefab = new GameObject(Path.GetFileName(path), true);
				prefab.m_placeholder = true;
				Shape(prefab, path);
				return prefab;
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject prefab = new GameObject(Path.GetFileName(path), true);
				prefab.m_placeholder = true;
				Shape(prefab, path);
				return prefab.GetComponent(type);
			}
			return type.IsAbstract ? null : (Object)Activator.CreateInstance(type, true);
		}

		// The prefab's shape, where the Resources folder holds one as "PATH.prefab": its children by path
		// and the components on each, for the code that walks a prefab's children itself. A component
		// may set fields as the prefab sets them, a GameObject field by its path in the prefab ("." the
		// root): {"Message": ["UILabel"], "Button01": ["UIButton", "UIButtonMessage:functionName=OnOk:target=."]};
		// "active=false" holds the object switched off.
		// Anything else the code looks up stays a placeholder.
		static void Shape(GameObject prefab, string path)
		{
			string file = Path.Combine(Folder, path + ".prefab");
			if (!File.Exists(file))
			{
				return;
			}
			foreach (KeyValuePair<string, string[]> entry in JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file)))
			{
				GameObject child = entry.Key == "." ? prefab : prefab.transform.Find(entry.Key).gameObject;
				foreach (string component in entry.Value)
				{
					// "active=false": the prefab holds the object switched off.
					if (component == "active=false")
					{
						child.SetActive(false);
						continue;
					}
					string[] parts = component.Split(':');
					Type componentType = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(parts[0])).FirstOrDefault(t => t != null);
					if (componentType == null)
					{
						Debug.LogError("Prefab " + path + ": no component " + parts[0]);
						continue;
					}
					Component added = child.AddComponent(componentType);
					foreach (string setting in parts.Skip(1))
					{
						string[] field = setting.Split('=');
						System.Reflection.FieldInfo info = componentType.GetField(field[0]);
						info.SetValue(added, info.FieldType == typeof(GameObject)
							? (field[1] == "." ? prefab : prefab.transform.Find(field[1]).gameObject) : (object)field[1]);
					}
				}
			}
		}

		public static void UnloadAsset(Object asset)
		{
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation operation = new AsyncOperation();
			operation.m_done = true;
			return operation;
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] m_bytes;

		public TextAsset() : this(new byte[0])
		{
		}

		internal TextAsset(byte[] bytes)
		{
			m_bytes = bytes;
		}

		public byte[] bytes
		{
			get { return m_bytes; }
		}

		public string text
		{
			get { return System.Text.Encoding.UTF8.GetString(m_bytes); }
		}
	}
}
