// The engine's host part, for the Unity stand-in: its scene table stands in for the scene files (the
// root behaviours of each scene, by type name), it loads the first scene, runs frames and takes typed
// commands, one a line, from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Builds each scene from the tables above (object paths mapped to the components, tag and rotation
/// put on them), registers one builder per scene with EngineHost, loads the first scene, and then
/// drives the engine from command lines read from standard input. Main may first start a local
/// GameServer.Server and set GAME_URL_MAP, so that the mapping is in place before Start loads any
/// scene. Start must run before Execute. Every command finds objects through the live hierarchy:
/// FindByPath, Under, Walk and PathOf, with no lookup table of their own. Paths are written as
/// "Root/Child/Name", the same form as the table keys.
/// </summary>
public static class HostProgram
{
	/// <summary>
	/// Start always loads this scene first. It is the scene whose LoadingInstance Start waits on
	/// when GAME_START_SCENE names another scene.
	/// </summary>
	public const string FirstScene = "LoadingScene";

	// What each scene file holds for the UI: the UI root with its cameras, the HUD and the windows' parent
	// (an object's path -> the components on it).
	static readonly Dictionary<string, string[]> Ui = new Dictionary<string, string[]>
	{
		{ "UI Root", new[] { "UIRoot" } },
		{ "UI Root/UICamera", new[] { "UnityEngine.Camera", "UICamera" } },
		{ "UI Root/UICamera Foreground", new[] { "UnityEngine.Camera" } },
		{ "UI Root/HUD", new[] { "UIPanel" } },
		{ "UI Root/Windows", new string[0] },
	};

	// The home base: its HUD's widgets, which the code looks up by name.
	static readonly Dictionary<string, string[]> WorldScene = new Dictionary<string, string[]>
	{
		{ "UI Root/ItemCamera", new[] { "UnityEngine.Camera" } },
		{ "UI Root/ItemCamera Foreground", new[] { "UnityEngine.Camera" } },
		{ "UI Root/Windows/Tips", new string[0] },
		{ "UI Root/HUD/Label Tips", new[] { "UILabel" } },
		{ "UI Root/HUD/Popup List", new string[0] },
		{ "UI Root/HUD/Popup List/Grid", new[] { "UIGrid" } },
		{ "UI Root/HUD/Popup List/0 Main", new[] { "UIButton", "UIButtonMessage:functionName=OnShop" } },
		{ "UI Root/HUD/Popup List/0 Main/Badge", new string[0] },
		{ "UI Root/HUD/Popup List/0 Main/Badge/Label", new[] { "UILabel" } },
		{ "UI Root/HUD/Popup List/2 Log", new[] { "UIButton", "UIButtonMessage:functionName=OnLog" } },
		{ "UI Root/HUD/Popup List/2 Log/Badge", new string[0] },
		{ "UI Root/HUD/Popup List/2 Log/Badge/Label", new[] { "UILabel" } },
		{ "UI Root/HUD/Popup List/Button Attack", new[] { "UIButton", "UIButtonMessage:functionName=OnAttack" } },
		{ "UI Root/HUD/Popup List/Button Attack/Badge", new string[0] },
		{ "UI Root/HUD/Popup List/Button Attack/Sprite Icon", new[] { "UISprite" } },
		{ "UI Root/HUD/Popup List/Button Attack/Label", new[] { "UILabel" } },
		{ "UI Root/HUD/Button Shop", new[] { "UIButton", "UIButtonMessage:functionName=OnShop:target=Instance" } },
		{ "UI Root/HUD/Button Shop/Badge", new string[0] },
		{ "UI Root/HUD/Button Settings", new[] { "UIButton" } },
		{ "UI Root/HUD/CommandRank Button", new[] { "UIButton" } },
		{ "UI Root/HUD/CommandRank Button/Sprite Glow", new[] { "UISprite" } },
		{ "UI Root/HUD/CommandRank Button/ChargeUp", new[] { "UIPlayTween" } },
		{ "UI Root/HUD/CommandRank Button/Notif", new string[0] },
		{ "UI Root/HUD/CommandRank Button/Notif/Label", new[] { "UILabel" } },
		{ "UI Root/HUD/CommandRank Button/Label PlayerLevel", new[] { "UILabel" } },
		{ "UI Root/HUD/Button Rigs", new[] { "UIButton" } },
		{ "UI Root/HUD/Button Alliance", new[] { "UIButton" } },
		{ "UI Root/HUD/Button Alliance/Label", new[] { "UILabel" } },
		{ "UI Root/HUD/Button Leaderboards", new[] { "UIButton" } },
		{ "UI Root/HUD/Button Demo", new[] { "UIButton" } },
		{ "UI Root/HUD/Label Demo", new[] { "UILabel" } },
		{ "UI Root/HUD/1 Chat", new[] { "UIButton", "UIButtonMessage:functionName=OnSocial:target=Instance" } },
		{ "UI Root/HUD/1 Chat/Badge", new string[0] },
		{ "UI Root/HUD/Objective", new[] { "UIButton" } },
		{ "UI Root/HUD/Objective/Label Name", new[] { "UILabel" } },
		{ "UI Root/HUD/Objective/Label Desc", new[] { "UILabel" } },
		{ "UI Root/HUD/Phazon", new string[0] },
		{ "UI Root/HUD/Phazon/Slider", new[] { "UISlider" } },
		{ "UI Root/HUD/Credits", new string[0] },
		{ "UI Root/HUD/Credits/Slider", new[] { "UISlider" } },
		{ "UI Root/HUD/Label PlayerPhazon", new[] { "UILabel" } },
		{ "UI Root/HUD/Label PlayerCredits", new[] { "UILabel" } },
		{ "UI Root/HUD/Label PlayerMerits", new[] { "UILabel" } },
		{ "UI Root/HUD/XP", new string[0] },
		{ "UI Root/HUD/XP/Label", new[] { "UILabel" } },
		{ "UI Root/HUD/XP/Slider", new[] { "UISlider" } },
		{ "UI Root/HUD/PowerCells", new string[0] },
		{ "UI Root/HUD/PowerCells/Label", new[] { "UILabel" } },
		{ "UI Root/HUD/PowerCells/Sprite", new[] { "UISprite" } },
		{ "UI Root/HUD/AnchorTopRight", new string[0] },
		{ "UI Root/HUD/AnchorTopRight/Promo", new[] { "UIButton" } },
		{ "UI Root/HUD/AnchorTopRight/Promo/Label", new[] { "UILabel" } },
		{ "UI Root/HUD/AnchorTopRight/Promo/Pane", new string[0] },
		{ "UI Root/HUD/AnchorTopRight/Promo/Quad", new string[0] },
		{ "Main Camera", new[] { "tag=MainCamera", "euler=60,45,0", "UnityEngine.Camera" } },
		{ "Instance", new[] { "WorldInstance" } },
	};

	// The meta map: the map's behaviours, its camera, the terrain cameras and the navigation planet with
	// its overlay, which the code looks up by name.
	static readonly Dictionary<string, string[]> MetaScene = new Dictionary<string, string[]>
	{
		{ "UI Root/ItemCamera", new[] { "UnityEngine.Camera" } },
		{ "UI Root/ItemCamera Foreground", new[] { "UnityEngine.Camera" } },
		{ "UI Root/NavigationOverlay", new[] { "UIPanel", "TweenAlpha" } },
		{ "UI Root/NavigationOverlay/Widget", new[] { "UIWidget" } },
		{ "UI Root/NavigationOverlay/LabelCoordinate", new[] { "UILabel" } },
		{ "UI Root/NavigationOverlay/LabelZoom", new[] { "UILabel" } },
		{ "UI Root/NavigationScreen", new[] { "UISprite" } },
		{ "Main Camera", new[] { "tag=MainCamera", "UnityEngine.Camera", "metaMap.MetaCamera" } },
		{ "NavigationCamera", new[] { "UnityEngine.Camera" } },
		{ "TemperateRoot", new string[0] },
		{ "TerrainRoot", new string[0] },
		{ "TerrainRoot/TerrainCamera", new[] { "UnityEngine.Camera" } },
		{ "NavigationRoot", new[] { "MetamapNavigationBehaviour" } },
		{ "NavigationRoot/NavigationPlanet", new[] { "UnityEngine.MeshRenderer" } },
		{ "Instance", new[] { "MetaMapInstance" } },
		{ "MetaMapManager", new[] { "MetaMapManager", "metaMap.zone.MetaMapZoneManager" } },
	};

	// The fight: its camera, which looks down on the ground at an angle ("euler=X,Y,Z": the object's
	// rotation).
	static readonly Dictionary<string, string[]> CombatScene = new Dictionary<string, string[]>
	{
		{ "UI Root/ItemCamera", new[] { "UnityEngine.Camera" } },
		{ "UI Root/ItemCamera Foreground", new[] { "UnityEngine.Camera" } },
		{ "UI Root/HUD/Label Tips", new[] { "UILabel" } },
		{ "UI Root/HUD/Button Attack", new[] { "UIButton" } },
		{ "UI Root/HUD/Button Attack/Label", new[] { "UILabel" } },
		{ "UI Root/HUD/Button Attack/Label Cost", new[] { "UILabel" } },
		{ "UI Root/HUD/Button Attack/2 Resource", new[] { "UISprite" } },
		{ "UI Root/HUD/Button Return", new[] { "UIButton" } },
		{ "UI Root/HUD/Button Return/Label", new[] { "UILabel" } },
		{ "UI Root/HUD/Button Return/Sprite Icon", new[] { "UISprite" } },
		{ "UI Root/HUD/Button Pause", new[] { "UIButton" } },
		{ "UI Root/HUD/Button Quit", new[] { "UIButton" } },
		{ "UI Root/HUD/Resources", new string[0] },
		{ "UI Root/HUD/Resources/Phazon", new[] { "UISlider" } },
		{ "UI Root/HUD/Resources/Credits", new[] { "UISlider" } },
		{ "UI Root/HUD/Label PlayerPhazon", new[] { "UILabel" } },
		{ "UI Root/HUD/Label PlayerCredits", new[] { "UILabel" } },
		{ "UI Root/HUD/Timer", new[] { "CombatTimer" } },
		{ "UI Root/HUD/Timer/Label", new[] { "UILabel" } },
		{ "UI Root/HUD/Mechs", new string[0] },
		{ "UI Root/HUD/Mechs/UI Table", new[] { "UITable" } },
		{ "UI Root/HUD/Mechs/UI Table/Mech", new[] { "UIButton" } },
		{ "UI Root/HUD/Mechs/UI Table/Mech/Sprite Mech", new[] { "UITexture" } },
		{ "UI Root/HUD/Mechs/UI Table/Mech/Sprite Checked", new[] { "UISprite" } },
		{ "UI Root/HUD/Mechs/UI Table/Mech/Label Level", new[] { "UILabel" } },
		{ "UI Root/HUD/Mechs/UI Table/Mech/FX_Disabled", new string[0] },
		{ "UI Root/HUD/Abilities", new string[0] },
		{ "UI Root/HUD/Abilities/UI Grid", new[] { "UIGrid" } },
		{ "UI Root/HUD/Abilities/UI Grid/Ability", new string[0] },
		{ "UI Root/HUD/Abilities/UI Grid/Ability/RadialTimer", new[] { "UISprite" } },
		{ "UI Root/HUD/Abilities/UI Grid/Ability/Sprite Icon", new[] { "UISprite", "UIButton" } },
		{ "UI Root/HUD/Abilities/UI Grid/Ability/Sprite Checked", new[] { "UISprite" } },
		{ "UI Root/HUD/Abilities/UI Grid/Ability/ChargeUp", new[] { "UIPlayTween" } },
		{ "UI Root/HUD/Abilities/UI Grid/Ability/Sprite Dead", new[] { "UISprite" } },
		{ "UI Root/HUD/Abilities/UI Grid/Ability/Sprite Stunned", new[] { "UISprite" } },
		{ "UI Root/HUD/Reinforcements", new string[0] },
		{ "UI Root/HUD/Reinforcements/Unit 30", new[] { "UIButton" } },
		{ "UI Root/HUD/Reinforcements/Unit 30/Sprite Mech", new[] { "UITexture" } },
		{ "UI Root/HUD/Reinforcements/Unit 30/Sprite Checked", new[] { "UISprite" } },
		{ "UI Root/HUD/Reinforcements/Unit 30/Label Level", new[] { "UILabel" } },
		{ "UI Root/HUD/Reinforcements/Unit 30/Progress Bar", new[] { "UISlider" } },
		{ "UI Root/HUD/Reinforcements/Unit 30/ChargeUp", new[] { "UIPlayTween" } },
		{ "UI Root/HUD/Reinforcements/Unit 20", new[] { "UIButton" } },
		{ "UI Root/HUD/Reinforcements/Unit 20/Sprite Mech", new[] { "UITexture" } },
		{ "UI Root/HUD/Reinforcements/Unit 20/Sprite Checked", new[] { "UISprite" } },
		{ "UI Root/HUD/Reinforcements/Unit 20/Label Level", new[] { "UILabel" } },
		{ "UI Root/HUD/Reinforcements/Unit 20/Progress Bar", new[] { "UISlider" } },
		{ "UI Root/HUD/Reinforcements/Unit 20/ChargeUp", new[] { "UIPlayTween" } },
		{ "UI Root/HUD/Reinforcements/Unit 10", new[] { "UIButton" } },
		{ "UI Root/HUD/Reinforcements/Unit 10/Sprite Mech", new[] { "UITexture" } },
		{ "UI Root/HUD/Reinforcements/Unit 10/Sprite Checked", new[] { "UISprite" } },
		{ "UI Root/HUD/Reinforcements/Unit 10/Label Level", new[] { "UILabel" } },
		{ "UI Root/HUD/Reinforcements/Unit 10/Progress Bar", new[] { "UISlider" } },
		{ "UI Root/HUD/Reinforcements/Unit 10/ChargeUp", new[] { "UIPlayTween" } },
		{ "UI Root/HUD/Powers", new string[0] },
		{ "UI Root/HUD/Powers/Grid", new[] { "UIGrid" } },
		{ "UI Root/HUD/Powers/Grid/Power", new string[0] },
		{ "UI Root/HUD/Powers/Grid/Power/RadialTimer", new[] { "UISprite" } },
		{ "UI Root/HUD/Powers/Grid/Power/Sprite Icon", new[] { "UISprite", "UIButton" } },
		{ "UI Root/HUD/Powers/Grid/Power/Sprite Checked", new[] { "UISprite" } },
		{ "UI Root/HUD/Powers/Grid/Power/Label Quantity", new[] { "UILabel" } },
		{ "UI Root/HUD/Powers/Grid/Power/ChargeUp", new[] { "UIPlayTween" } },
		{ "UI Root/HUD/Hint", new string[0] },
		{ "UI Root/HUD/Panel", new string[0] },
		{ "UI Root/HUD/Panel/Sprite Command Rank", new string[0] },
		{ "UI Root/HUD/Panel/Sprite Command Rank/Label Name", new[] { "UILabel" } },
		{ "UI Root/HUD/Panel/Sprite Command Rank/Label NameExpand", new[] { "UILabel" } },
		{ "UI Root/HUD/Panel/Sprite Command Rank/Label Rank", new[] { "UILabel" } },
		{ "UI Root/HUD/Panel/Sprite Command Rank/Label Level", new[] { "UILabel" } },
		{ "UI Root/HUD/Panel/View Alliance", new string[0] },
		{ "UI Root/HUD/Panel/View Alliance/Label Alliance Name", new[] { "UILabel" } },
		{ "UI Root/HUD/Panel/View Alliance/Label Name", new[] { "UILabel" } },
		{ "UI Root/HUD/Panel/View Alliance/Label NameExpand", new[] { "UILabel" } },
		{ "UI Root/HUD/Panel/View Alliance/Label Rank", new[] { "UILabel" } },
		{ "UI Root/HUD/Panel/View Alliance/Label Level", new[] { "UILabel" } },
		{ "UI Root/HUD/Panel/Label Available", new[] { "UILabel" } },
		{ "UI Root/HUD/Panel/Label Damage", new[] { "UILabel" } },
		{ "UI Root/HUD/Panel/Resource", new string[0] },
		{ "UI Root/HUD/Panel/Resource/Bar", new[] { "UIProgressBar" } },
		{ "UI Root/HUD/Panel/Credits", new string[0] },
		{ "UI Root/HUD/Panel/Credits/Bar", new[] { "UIProgressBar" } },
		{ "UI Root/HUD/Panel/AvailableLoot", new string[0] },
		{ "UI Root/HUD/Panel/AvailableLoot/Label_Resource", new[] { "UILabel" } },
		{ "UI Root/HUD/Panel/AvailableLoot/Label_Credits", new[] { "UILabel" } },
		{ "Main Camera", new[] { "tag=MainCamera", "euler=60,45,0", "UnityEngine.Camera", "DecalRenderer" } },
		{ "Instance", new[] { "CombatInstance" } },
	};

	// Scene name -> objects -> the behaviours on them that nothing in the code creates or adds ("tag=T":
	// the object's tag).
	static readonly Dictionary<string, Dictionary<string, string[]>> Scenes = new Dictionary<string, Dictionary<string, string[]>>
	{
		{ FirstScene, new Dictionary<string, string[]> { { "Instance", new[] { "LoadingInstance", "loading.IntroController" } } } },
		{ "TitleScene", new Dictionary<string, string[]> { { "Instance", new[] { "TitleInstance" } } } },
		{ "WorldScene", WorldScene },
		{ "MetaScene2", MetaScene.Concat(HudResources()).ToDictionary(e => e.Key, e => e.Value) },
		{ "CombatScene", CombatScene },
		// the debug animation viewer, which no scene loads
		{ "AnimTestScene", new Dictionary<string, string[]> { { "Main Camera", new[] { "tag=MainCamera", "UnityEngine.Camera" } }, { "Instance", new[] { "debug.AnimTestInstance" } } } },
	};

	// The home base's HUD widgets of the player's resources, which the meta map's HUD shows too.
	static IEnumerable<KeyValuePair<string, string[]>> HudResources()
	{
		// Each name matches its HUD object and everything under it. For example, "XP" matches "UI
		// Root/HUD/XP" and "UI Root/HUD/XP/Label", but the trailing "/" keeps it from matching a
		// sibling such as "UI Root/HUD/XPBar".
		string[] widgets = { "Label PlayerPhazon", "Label PlayerCredits", "Label PlayerMerits", "XP", "Phazon", "Credits" };
		// This runs inside the initializer of Scenes, which is declared after WorldScene, so
		// WorldScene is already filled in. The Concat in Scenes turns the result into a
		// dictionary, which throws on a repeated key, so MetaScene must not hold any of these HUD
		// paths itself.
		return WorldScene.Where(e => widgets.Any(w => e.Key == "UI Root/HUD/" + w || e.Key.StartsWith("UI Root/HUD/" + w + "/")));
	}

	/// <summary>
	/// Returns 0 both when the input ends and when "quit" is given. It sends the quit message,
	/// resets the engine and disposes the server in that order.
	/// </summary>
	public static int Main()
	{
		// Without the setting GAME_URL_MAP, the server stand-in runs in this process on a free port and
		// the code's server addresses are pointed at it.
		GameServer.Server server = null;
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_URL_MAP")))
		{
			// The server serves Resources.Folder and keeps its own files in a "server" folder
			// under Application.persistentDataPath.
			server = GameServer.Server.Start(Resources.Folder, Path.Combine(Application.persistentDataPath, "server"), 0);
			// The variable is set in this process before Start, so any scene code that reads it
			// during loading sees the mapping to server.Url.
			Environment.SetEnvironmentVariable("GAME_URL_MAP", UrlMap(server.Url));
			Console.WriteLine("server stand-in at " + server.Url);
		}
		// Start writes its messages, such as types missing from the build, to standard output.
		Start(Console.Out);
		string line;
		// ReadLine gives null at the end of the input, which ends the run the same way "quit"
		// does.
		while ((line = Console.ReadLine()) != null)
		{
			// Execute returns false only for "quit". Every other line, even one with an unknown
			// command, keeps the loop going.
			if (!Execute(line, Console.Out))
			{
				break;
			}
		}
		// As Unity does on quitting, every object hears OnApplicationQuit before the scene goes.
		foreach (GameObject go in Roots().ToArray())
		{
			// The roots were copied into an array first, so a handler that adds or removes objects
			// does not change the sequence being walked. DontRequireReceiver lets objects without
			// the method pass silently.
			go.BroadcastMessage("OnApplicationQuit", SendMessageOptions.DontRequireReceiver);
		}
		// The server is disposed only after the engine has been reset, so no scene object is left
		// running against it.
		EngineHost.Reset();
		if (server != null)
		{
			server.Dispose();
		}
		return 0;
	}

	// The GAME_URL_MAP setting that points the code's server addresses at the server stand-in.
	public static string UrlMap(string serverUrl)
	{
		// Three "prefix=replacement" pairs separated by ";". Each of the three service prefixes is
		// mapped to the same server URL.
		return "https://config.example/=" + serverUrl + ";https://assets-cdn.example/=" + serverUrl + ";https://rpc-game.example/=" + serverUrl;
	}

	// Registers the scene table and loads the first scene.
	public static void Start(TextWriter output)
	{
		// Each scene gets its own builder, which EngineHost calls when that scene is loaded, not
		// now.
		foreach (KeyValuePair<string, Dictionary<string, string[]>> scene in Scenes)
		{
			// Each closure captures its own scene's table.
			Dictionary<string, string[]> objects = scene.Value;
			EngineHost.RegisterScene(scene.Key, () => Build(objects, output));
		}
		// The boot scene is loaded even when a start scene is set, because that scene depends on
		// data the boot scene loads.
		EngineHost.LoadScene(FirstScene);
		// The setting GAME_START_SCENE names a scene to start in instead: the boot scene loads the game's
		// data first, then that scene is loaded.
		string startScene = Environment.GetEnvironmentVariable("GAME_START_SCENE");
		if (!string.IsNullOrEmpty(startScene))
		{
			// Waits at most 3000 frames for LoadingInstance.isInitComplete. If the data is still
			// not ready by then, the start scene is loaded anyway.
			for (int i = 0; i < 3000 && !LoadingInstance.isInitComplete(); i++)
			{
				EngineHost.RunFrame();
			}
			EngineHost.LoadScene(startScene);
		}
	}

	/// <summary>
	/// Creates one GameObject per entry, named after the last path segment and parented under the
	/// object at the rest of the path. It then puts on the listed tag, rotation and components. The
	/// parent is looked up with GameObject.Find, so a parent must be built before its children.
	/// That is why the Ui entries, which hold "UI Root", come before the scene's own entries, and
	/// why each table lists parents before children.
	/// </summary>
	static void Build(Dictionary<string, string[]> objects, TextWriter output)
	{
		// Fields that point at a GameObject are set only after every entry exists, because the
		// target may come later in the table.
		List<Action> links = new List<Action>();
		// Keyed by the full table path, not the object's name, so a field value such as
		// "target=Instance" resolves to built["Instance"].
		Dictionary<string, GameObject> built = new Dictionary<string, GameObject>();
		foreach (KeyValuePair<string, string[]> entry in Ui.Concat(objects))
		{
			// For "UI Root/HUD/XP/Label", slash is 14: the name is "Label" and the parent path is
			// "UI Root/HUD/XP". For a root such as "Instance", slash is -1, so the name is the
			// whole key and no parent is set.
			int slash = entry.Key.LastIndexOf('/');
			GameObject go = new GameObject(entry.Key.Substring(slash + 1));
			built[entry.Key] = go;
			if (slash >= 0)
			{
				go.transform.parent = GameObject.Find(entry.Key.Substring(0, slash)).transform;
			}
			foreach (string typeName in entry.Value)
			{
				if (typeName.StartsWith("tag="))
				{
					// For example, "tag=MainCamera" gives the tag "MainCamera".
					go.tag = typeName.Substring(4);
					continue;
				}
				if (typeName.StartsWith("euler="))
				{
					// For example, "euler=60,45,0" gives the angles [60, 45, 0] in degrees.
					// InvariantCulture makes "." the decimal separator whatever the machine's
					// locale.
					float[] angles = typeName.Substring(6).Split(',').Select(a => float.Parse(a, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
					go.transform.rotation = Quaternion.Euler(angles[0], angles[1], angles[2]);
					continue;
				}
				// "Type:field=value": the component with one of its fields set, as the scene file sets it.
				string[] parts = typeName.Split(':', '=');
				// The type is looked up by its full name, first in the assembly that holds UILabel
				// and then in the one that holds GameObject. A type in a namespace must be written
				// with it, as in "metaMap.MetaCamera".
				Type type = typeof(UILabel).Assembly.GetType(parts[0]) ?? typeof(GameObject).Assembly.GetType(parts[0]);
				if (type == null)
				{
					// The object is still built, just without this component, and the next spec is
					// processed.
					output.WriteLine(typeName + " is not in the build");
					continue;
				}
				Component component = go.AddComponent(type);
				// Pairs start at index 1. With five parts, the loop handles (1,2) and (3,4), and a
				// trailing field without a value is ignored.
				for (int i = 1; i + 1 < parts.Length; i += 2)
				{
					System.Reflection.FieldInfo field = type.GetField(parts[i]);
					string value = parts[i + 1];
					// A GameObject field names an object of this scene by its path in the table, set once the
					// whole scene stands.
					if (field.FieldType == typeof(GameObject))
					{
						// field, component and value are declared inside the loops, so each
						// deferred action keeps its own values. The value must be a table path
						// built in this scene.
						links.Add(() => field.SetValue(component, built[value]));
					}
					else
					{
						// Every other field is given the raw string. Reflection's SetValue accepts
						// it only for a field that can hold a string.
						field.SetValue(component, value);
					}
				}
			}
		}
		// Run last, so a reference can point at any object in the table, whatever its place in the
		// order.
		foreach (Action link in links)
		{
			link();
		}
	}

	// Runs one command; false when the run ends.
	public static bool Execute(string line, TextWriter output)
	{
		// Blank lines and lines starting with "#" are comments and let the run continue.
		line = line.Trim();
		if (line.Length == 0 || line.StartsWith("#"))
		{
			return true;
		}
		// The command is the first word and the argument is the rest, trimmed. For example, "tree
		// UI Root/HUD " gives "tree" and "UI Root/HUD". A line with no space has an empty
		// argument.
		int space = line.IndexOf(' ');
		string command = space < 0 ? line : line.Substring(0, space);
		string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
		switch (command)
		{
			case "frames":
				EngineHost.RunFrames(int.Parse(arg));
				break;
			case "wait":
				// Seconds are turned into frames and rounded up, so the wait is never shorter than
				// asked. For example, with a step of 0.1 s, "wait 0.25" runs ceil(2.5) = 3 frames.
				EngineHost.RunFrames((int)Math.Ceiling(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture) / EngineHost.FrameStep));
				break;
			case "click":
			case "press":
				// "press X,Y": a touch on the screen at that point (the world under it, not an object).
				string[] point = arg.Split(',');
				float px, py;
				// Only "press" with exactly two numbers is read as a screen point. Any other
				// argument, including "click 10,20", is looked up as an object path.
				if (command == "press" && point.Length == 2 && float.TryParse(point[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out px)
					&& float.TryParse(point[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out py))
				{
					Input.Tap(new Vector3(px, py, 0f));
					break;
				}
				// The path may end in "#N" to pick the Nth match.
				GameObject target = FindByPath(arg);
				if (target == null)
				{
					output.WriteLine("no active object at " + arg);
				}
				else if (command == "click")
				{
					UICamera.Click(target);
				}
				else
				{
					// A world object, one with no UIRoot above it, first gets a tap at its screen
					// position through the main camera and then the press. A UI object gets the
					// press alone.
					if (target.GetComponentInParent<UIRoot>() == null && Camera.main != null)
					{
						// An object of the world, not of the UI: the touch is where the main camera shows it.
						Input.Tap(Camera.main.WorldToScreenPoint(target.transform.position));
					}
					UICamera.Press(target);
				}
				break;
			case "drag":
				Drag(arg, output);
				break;
			case "type":
				TypeText(arg, output);
				break;
			case "slide":
				// The last space separates the path from the value, so the path may contain
				// spaces. For example, "UI Root/HUD/XP/Slider 0.5" gives that path and the value
				// 0.5. No space at all, or a Slide that returns false, gives the message below.
				int last = arg.LastIndexOf(' ');
				if (last < 0 || !UICamera.Slide(FindByPath(arg.Substring(0, last)), float.Parse(arg.Substring(last + 1), System.Globalization.CultureInfo.InvariantCulture)))
				{
					output.WriteLine("no slider at " + arg);
				}
				break;
			case "labels":
				foreach (GameObject go in Under(arg))
				{
					// Only the first UILabel on each active object is printed, after the object's
					// full path.
					UILabel label = go.GetComponents<UILabel>().FirstOrDefault();
					if (label != null)
					{
						output.WriteLine(PathOf(go.transform) + ": " + label.text);
					}
				}
				break;
			case "tree":
				List<GameObject> tree = Under(arg);
				foreach (GameObject go in tree)
				{
					// The depth is counted on the full path from the root, not relative to PATH.
					// For example, "UI Root/HUD/XP" has two slashes and so gets four spaces.
					int depth = PathOf(go.transform).Count(c => c == '/');
					// Transform is left out because every object has one. Unlike "scene", this
					// lists every kind of component.
					string components = string.Join(", ", go.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name));
					// The object named by PATH also tells where it stands.
					output.WriteLine(new string(' ', depth * 2) + go.name + (components.Length > 0 ? " [" + components + "]" : "")
						+ (arg.Length > 0 && go == tree[0] ? " at " + go.transform.position : ""));
				}
				break;
			case "scene":
				output.WriteLine("scene " + Application.loadedLevelName);
				foreach (GameObject go in Roots())
				{
					// Only root objects are listed here, and only their MonoBehaviours.
					string components = string.Join(", ", go.GetComponents<MonoBehaviour>().Select(c => c.GetType().Name));
					output.WriteLine("  " + go.name + (components.Length > 0 ? " [" + components + "]" : ""));
				}
				break;
			case "quit":
				return false;
			default:
				output.WriteLine("unknown command: " + command + " (frames N, wait S, click PATH, press PATH, drag X,Y X,Y [X,Y X,Y], type PATH TEXT, slide PATH VALUE, labels [PATH], tree [PATH], scene, quit)");
				break;
		}
		return true;
	}

	// "drag X,Y X,Y": a finger touches the screen at the first point, moves over DragSteps frames and lifts
	// at the second; a second pair of points is a second finger (a pinch). The frames run.
	const int DragSteps = 10;

	static void Drag(string arg, TextWriter output)
	{
		// Empty entries are dropped, so extra spaces between points do no harm.
		string[] points = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (points.Length != 2 && points.Length != 4)
		{
			output.WriteLine("drag takes two points (one finger) or four (two fingers): X,Y X,Y [X,Y X,Y]");
			return;
		}
		// There is one finger per pair: two points give one finger and four give two. Finger i
		// goes from points[2i] to points[2i+1], so a pinch is written as start1 end1 start2 end2.
		Vector2[] from = new Vector2[points.Length / 2];
		Vector2[] to = new Vector2[points.Length / 2];
		for (int i = 0; i < from.Length; i++)
		{
			from[i] = Point(points[2 * i]);
			to[i] = Point(points[2 * i + 1]);
		}
		Input.Drag(from, to, DragSteps);
		// With DragSteps at 10, this runs 11 frames before the command returns.
		EngineHost.RunFrames(DragSteps + 1);
	}

	static Vector2 Point(string text)
	{
		// For example, "100,200.5" gives (100, 200.5). Parts after the second are ignored.
		float[] xy = text.Split(',').Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
		return new Vector2(xy[0], xy[1]);
	}

	// "type PATH TEXT": the path is the longest leading part of the words that names an active object.
	static void TypeText(string arg, TextWriter output)
	{
		// Split keeps empty entries, so runs of spaces are typed as they were given. Longer paths
		// are tried first, and at least one word is always left over as the text.
		string[] words = arg.Split(' ');
		for (int n = words.Length - 1; n >= 1; n--)
		{
			// For "Input Field hello world", this tries "Input Field hello", then "Input Field",
			// which leaves the text "hello world".
			GameObject target = FindByPath(string.Join(" ", words.Take(n)));
			if (target != null)
			{
				UICamera.Type(target, string.Join(" ", words.Skip(n)));
				return;
			}
		}
		output.WriteLine("no active object in: " + arg);
	}

	static IEnumerable<GameObject> Roots()
	{
		// A root is any object without a parent.
		return UnityEngine.Object.FindObjectsOfType(typeof(GameObject)).Cast<GameObject>().Where(go => go.transform.parent == null);
	}

	// The active objects in hierarchy order, under the object at path (all when the path is empty).
	static List<GameObject> Under(string path)
	{
		// An empty path walks every root. A path that matches no active object gives an empty
		// list.
		List<GameObject> list = new List<GameObject>();
		if (path.Length == 0)
		{
			foreach (GameObject root in Roots())
			{
				Walk(root.transform, list);
			}
		}
		else
		{
			GameObject start = FindByPath(path);
			if (start != null)
			{
				Walk(start.transform, list);
			}
		}
		return list;
	}

	static void Walk(Transform t, List<GameObject> list)
	{
		// An inactive object cuts off its whole subtree, so nothing under it is ever listed,
		// printed or found by path.
		if (!t.gameObject.activeInHierarchy)
		{
			return;
		}
		// The parent is added before its children, so the list is in depth-first order, with start
		// at index 0 whenever it is active.
		list.Add(t.gameObject);
		foreach (Transform child in t)
		{
			Walk(child, list);
		}
	}

	// The first active object whose hierarchy path ends with the given path (PATH#N: the Nth, where
	// several have that path).
	public static GameObject FindByPath(string path)
	{
		// For example, "Label#2" is the second active object, in Walk order, whose path ends in
		// "/Label". "#x", which is not a number, stays part of the path and the first match is
		// taken. "#0" never counts down to zero, so it returns null.
		int nth;
		int hash = path.LastIndexOf('#');
		if (hash < 0 || !int.TryParse(path.Substring(hash + 1), out nth))
		{
			nth = 1;
			hash = path.Length;
		}
		// Leading or trailing "/" are dropped, so "/UI Root/HUD" matches like "UI Root/HUD".
		path = path.Substring(0, hash).Trim('/');
		foreach (GameObject go in Under(""))
		{
			string full = PathOf(go.transform);
			// Matching after a "/" means only whole names match. "Label" finds ".../Label" but not
			// ".../Sprite Label", which ends in " Label".
			if ((full == path || full.EndsWith("/" + path, StringComparison.Ordinal)) && --nth == 0)
			{
				return go;
			}
		}
		return null;
	}

	static string PathOf(Transform t)
	{
		// Parent names are put in front, one at a time, which gives "UI Root/HUD/XP/Label", the
		// same form as the table keys.
		StringBuilder sb = new StringBuilder(t.name);
		for (Transform p = t.parent; p != null; p = p.parent)
		{
			sb.Insert(0, p.name + "/");
		}
		return sb.ToString();
	}
}
