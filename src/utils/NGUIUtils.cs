/*
 * Static helpers for an NGUI interface: they resolve layer numbers, find the scene's HUD, windows
 * parent and cameras, build windows from cached templates, wire clicks, fill labels, sliders,
 * badges and stat bars, and map world points into UI coordinates. All state is static and shared
 * by every caller. AppInit fills the LAYER_ numbers. SceneInit then looks up the scene objects and
 * builds the private Layer and the hit mask from those numbers. Dispose drops the scene
 * references. The camera enable methods keep per-camera reference counts, and showInfoBars reads
 * the IS_PERCENT and IS_BADPOS flags a caller sets just before it and clears them afterwards.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using System.Linq;
using System;

namespace utils
{
	public class NGUIUtils : MonoBehaviour
	{
		/// <summary>
		/// Read by the showInfoBars overload that takes a resourceIndex to choose the percent text
		/// form; set it just before the call, since the bar-drawing overload resets it to false
		/// after every call.
		/// </summary>
		public static bool IS_PERCENT = false;
		/// <summary>
		/// Picks the bad-position text and tints the "Foreground Plus" sprite in showInfoBars, but
		/// only when the value changed and IS_PERCENT is not also set; like IS_PERCENT it is
		/// cleared after each call.
		/// </summary>
		public static bool IS_BADPOS = false;

		/// <summary>
		/// The floating-text kinds that stand for resources, a subset of FloatingTextType.
		/// </summary>
		public static FloatingTextType[] ResourceFloatingTexts =
		{
			FloatingTextType.Phazon,
			FloatingTextType.Credits,
			FloatingTextType.Influence
		};

		/// <summary>
		/// Anchor codes for Create; only ANCHOR_DYNAMIC and ENSURE_SINGLETON change behaviour, and
		/// every other value, this one included, parents the new object under the windows parent.
		/// </summary>
		public const int ANCHOR_HUD = 0;
		public const int ANCHOR_WINDOWS = 1;
		public const int ANCHOR_DYNAMIC = 2;
		// In the windows, after removing the one made before from the same prefab.
		public const int ENSURE_SINGLETON = 3;

		/// <summary>
		/// Where a window goes among the others: below them all, or above.
		/// </summary>
		public enum ELayer
		{
			Bottom,
			Top
		}

		// The windows made with ENSURE_SINGLETON, by prefab name.
		private static Dictionary<string, GameObject> m_singletons = new Dictionary<string, GameObject>();

		public const float VIEWPORT_HEIGHT = 768;

		/// <summary>
		/// Layer numbers filled by AppInit from layer names; they hold zero until then, a name with
		/// no layer gives -1, and SceneInit builds the hit mask from three of them.
		/// </summary>
		public static int LAYER_MECH;
		public static int LAYER_UI;
		public static int LAYER_UI_OBJECT;
		public static int LAYER_FOREGROUND;
		public static int LAYER_FOREGROUND_OBJECT;
		public static int LAYER_CUTSCENE;
		public static int LAYER_WINDOW;
		public static int LAYER_ENVIRONMENT;
		public static int LAYER_SECTOR_TERRAIN;
		public static int LAYER_BLOOM;
		public static int LAYER_NAVIGATION_UI;

		public enum FloatingTextType
		{
			XP,
			Phazon,
			Credits,
			Influence,
			CriticalHit,
			HealthPickup,
		}

		/// <summary>
		/// Scratch rectangle rewritten by every convertToScreen call; only its width and height are
		/// used.
		/// </summary>
		private static Rect m_virtualViewport = new Rect();

		/// <summary>
		/// Built by SceneInit around the "UICamera" object; UiCam, DynamicLayer, CoordAdjustment
		/// and hit all read through it.
		/// </summary>
		private static Layer m_layer;
		private static GameObject m_windowsParent;
		private static GameObject m_hud;
		private static GameObject m_uiCamera;
		private static GameObject m_uiCameraForeground;
		private static GameObject m_itemCamera;
		private static GameObject m_itemCameraForeground;
		/// <summary>
		/// Cached lazily by convertToScreen and cleared by Dispose.
		/// </summary>
		private static Camera m_mainCamera;

		/// <summary>
		/// Bits for the UI, foreground and navigationUI layers, set in SceneInit and used by
		/// Layer.hit to filter raycasts.
		/// </summary>
		private static int m_layerMask;

		/// <summary>
		/// While this is non-null, GetNotifyActive reports only this object as active; in this
		/// class enableInput and SceneInit set it.
		/// </summary>
		public static GameObject TUTORIAL_SINGULAR = null;

		/// <summary>
		/// Reference counts for enableUiCamera and enableItemCamera; SceneInit starts the UI
		/// cameras at one, since it leaves them active, and the item cameras at zero, since it
		/// switches them off.
		/// </summary>
		private static int m_uiCameraRefs;
		private static int m_uiCameraForegroundRefs;
		private static int m_itemCameraRefs;
		private static int m_itemCameraForegroundRefs;
		
		/// <summary>
		/// Must run before SceneInit, because the hit mask built there shifts by these layer
		/// numbers.
		/// </summary>
		public static void AppInit()
		{
			LAYER_MECH = LayerMask.NameToLayer("mech");
			LAYER_UI = LayerMask.NameToLayer("UI");
			LAYER_UI_OBJECT = LayerMask.NameToLayer("swUI");
			LAYER_FOREGROUND = LayerMask.NameToLayer("foreground");
			LAYER_FOREGROUND_OBJECT = LayerMask.NameToLayer("itemForeground");
			LAYER_CUTSCENE = LayerMask.NameToLayer("cutscene");
			LAYER_WINDOW = LayerMask.NameToLayer("window");
			LAYER_ENVIRONMENT = LayerMask.NameToLayer("environment");
			LAYER_SECTOR_TERRAIN = LayerMask.NameToLayer("sectorTerrain");
			LAYER_BLOOM = LayerMask.NameToLayer("bloom");
			LAYER_NAVIGATION_UI = LayerMask.NameToLayer("navigationUI");
		}

		/// <summary>
		/// On wide screens every NGUI root gets a fixed manual size of 1136 by 640, the same work
		/// as setToStandardDimensions; otherwise the roots are left as they are.
		/// </summary>
		public static void Awake()
		{
			if (settings.ClientSettings.isWideScreen())
			{
				foreach (UIRoot root in UIRoot.list)
				{
					root.manualWidth = 1136;
					root.manualHeight = 640;
				}
			}
            
		}
    
		public static void setToStandardDimensions()
		{
			if (settings.ClientSettings.isWideScreen())
			{
				foreach (UIRoot root in UIRoot.list)
				{
					root.manualWidth = 1136;
					root.manualHeight = 640;
				}
			}
		}
		
		/// <summary>
		/// Call after AppInit once each scene is loaded. The cameras are looked up by name under
		/// the HUD's parent, so no camera field is set when there is no "HUD" object.
		/// </summary>
		public static void SceneInit()
		{
			m_hud = GameObject.Find("HUD");

			if (m_hud != null)
			{
                bool wideScreen = settings.ClientSettings.isWideScreen();
				var uiCamera = UnityUtils.getTransform(m_hud.transform.parent.gameObject, "UICamera");
				if (uiCamera != null)
				{
					m_uiCamera = uiCamera.gameObject;
				}

				var uiCameraForeground = UnityUtils.getTransform(m_hud.transform.parent.gameObject, "UICamera Foreground");
				if (uiCameraForeground != null)
				{
					m_uiCameraForeground = uiCameraForeground.gameObject;
				}

				var itemCam = UnityUtils.getTransform(m_hud.transform.parent.gameObject, "ItemCamera");
				if (itemCam != null)
				{
					m_itemCamera = itemCam.gameObject;
					// The item cameras get their z distance from client settings for the current
					// screen shape and start switched off, matching their zero reference counts
					// below.
					setCameraDist(m_itemCamera, wideScreen);
					m_itemCamera.SetActive(false);
				}

				itemCam = UnityUtils.getTransform(m_hud.transform.parent.gameObject, "ItemCamera Foreground");
				if (itemCam != null)
				{
					m_itemCameraForeground = itemCam.gameObject;
					setCameraDist(m_itemCameraForeground, wideScreen);
					m_itemCameraForeground.SetActive(false);
				}
			}

			// The counts are reset on every scene load, so a new scene starts from a known state
			// whatever the previous one left.
			m_uiCameraRefs = 1;
			m_uiCameraForegroundRefs = 1;
			m_itemCameraRefs = 0;
			m_itemCameraForegroundRefs = 0;

			m_layerMask = 1 << LAYER_UI | 1 << LAYER_FOREGROUND | 1 << LAYER_NAVIGATION_UI;

			m_windowsParent = GameObject.Find("Windows");

			// The Layer constructor throws when no "UICamera" object, camera component or UI root
			// is found, so such a scene fails here, after the fields above are already set.
			m_layer = new Layer("UICamera", true);

			TUTORIAL_SINGULAR = null;
		}

		/// <summary>
		/// Returns the active "ResourceBar" objects found under the first UI root's "DynamicLayer"
		/// child; the list is empty when there is no root, no such child or no active bar.
		/// </summary>
		public static List<GameObject> GetDefensiveRewards()
		{
			List<GameObject> list = new List<GameObject>();
			if (UIRoot.list.Count > 0 && UIRoot.list[0] != null)
			{
				Transform dynamicLayerTransform = UIRoot.list[0].transform.FindChild("DynamicLayer");
				if (dynamicLayerTransform != null)
				{
					GameObject dynamicLayer = dynamicLayerTransform.gameObject;
					List<Transform> resources = new List<Transform>();
					UnityUtils.getTransforms(dynamicLayer, "ResourceBar", resources);
					foreach (Transform resource in resources)
					{
						if (resource.gameObject.activeInHierarchy)
						{
							list.Add(resource.gameObject);
						}
					}
				}
			}
			return list;
		} 

		/// <summary>
		/// When TUTORIAL_SINGULAR is set, any other object is reported inactive whatever its own
		/// state; otherwise NGUI's active check decides.
		/// </summary>
		public static bool GetNotifyActive(GameObject go)
		{
			if (TUTORIAL_SINGULAR != null && go != TUTORIAL_SINGULAR)
			{
				return false;
			}

			return NGUITools.GetActive(go);
		}

		/// <summary>
		/// Disabling sets TUTORIAL_SINGULAR to the windows parent, so GetNotifyActive then passes
		/// only that object; enabling clears it.
		/// </summary>
		public static void enableInput(bool enable)
		{
			TUTORIAL_SINGULAR = enable ? null : Windows;
		}

		/// <summary>
		/// Only z of the local position changes; x and y are kept.
		/// </summary>
		private static void setCameraDist(GameObject cam, bool wideScreen)
		{
			Vector3 pos = cam.transform.localPosition;
			
			pos.z = wideScreen ? settings.ClientSettings.WidescreenItemCameraZPosition : settings.ClientSettings.ItemCameraZPosition;
			cam.transform.localPosition = pos;
		}

		/// <summary>
		/// After this, Active is false and UiCam and DynamicLayer return null. The windows parent
		/// and the reference counts stay until the next SceneInit replaces them, and the singleton
		/// table is not touched here.
		/// </summary>
		public static void Dispose()
		{
			m_itemCamera = null;
			m_itemCameraForeground = null;
			m_uiCamera = null;
			m_uiCameraForeground = null;
			m_layer = null;
			m_hud = null;
			m_mainCamera = null;
		}

		public static int TheLayerMask()
		{
			return m_layerMask;
		}

		/// <summary>
		/// Returns false before SceneInit or after Dispose, when no layer exists; on a hit,
		/// hitObject receives the collider.
		/// </summary>
		public static bool hit(Vector3 pos, ref System.Object hitObject)
		{
			if (m_layer != null)
			{
				if (m_layer.hit(pos, ref hitObject))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Finds the named object under parent, uses its UILabel or else the first one among its
		/// children, and writes the text only when it differs from what is shown.
		/// </summary>
		public static void setLabel(GameObject parent, string name, string txt)
		{
			Transform t = UnityUtils.getTransform(parent, name);
			UILabel l = t.gameObject.GetComponent(typeof(UILabel)) as UILabel;

			if (l == null)
			{
				l = t.gameObject.GetComponentInChildren(typeof(UILabel)) as UILabel;
			}

			if (l.text != txt)
			{
				l.text = txt;
			}
		}

		/// <summary>
		/// Text holding the NGUI "[-]" colour-end tag is written through the colour overload with a
		/// white label colour; other text keeps the label's current colour.
		/// </summary>
		public static void setColoredLabel(GameObject parent, string name, string txt)
		{
			if (txt.IndexOf("[-]") >= 0)
			{
				setLabel(parent, name, txt, Color.white);
			}
			else
			{
				setLabel(parent, name, txt);
			}
		}

		/// <summary>
		/// Unlike the three-argument form, this writes both text and colour every time, even when
		/// they are unchanged.
		/// </summary>
		public static void setLabel(GameObject parent, string name, string txt, Color color)
		{
			Transform t = UnityUtils.getTransform(parent, name);
			UILabel l = t.gameObject.GetComponent(typeof(UILabel)) as UILabel;

			if (l == null)
			{
				l = t.gameObject.GetComponentInChildren(typeof(UILabel)) as UILabel;
			}

            l.text = txt;

            l.color = color;

		}

		/// <summary>
		/// Uses getWidget's lookup and writes the value only when it differs.
		/// </summary>
		public static void setInput(GameObject parent, string name, string txt)
		{
			UIInput input = getWidget<UIInput>(parent, name);
			if (input.value != txt)
			{
				input.value = txt;
			}
		}

		/// <summary>
		/// Looks on the named object first, then through GetComponentInChildren, which also covers
		/// the object itself; returns null when neither holds a T.
		/// </summary>
		public static T getWidget<T>(GameObject parent, string name) where T : MonoBehaviour
		{
			Transform t = UnityUtils.getTransform(parent, name);
			T i = t.gameObject.GetComponent(typeof(T)) as T;
			if (i == null)
			{
				i = t.gameObject.GetComponentInChildren(typeof(T)) as T;
			}

			return i;
		}

		/// <summary>
		/// With MonoBehaviour as the type, this toggles whichever script component is found first
		/// on the named object or its children, not a particular widget.
		/// </summary>
		public static void setEnabled(GameObject parent, string name, bool enabled)
		{
			MonoBehaviour c = getWidget<MonoBehaviour>(parent, name);
			c.enabled = enabled;
		}

		/// <summary>
		/// Same lookup order as getWidget, writing the value only when it differs.
		/// </summary>
		public static void setSlider(GameObject parent, string name, float val)
		{
			Transform t = UnityUtils.getTransform(parent, name);
			UISlider s = t.gameObject.GetComponent(typeof(UISlider)) as UISlider;
			if (s == null)
			{
				s = t.gameObject.GetComponentInChildren(typeof(UISlider)) as UISlider;
			}

			if (s.value != val)
			{
				s.value = val;
			}
		}

		/// <summary>
		/// Walks the whole subtree depth-first, pointing every UIButtonMessage at target.
		/// </summary>
		public static void setTarget(GameObject ui, GameObject target)
		{
			UIButtonMessage[] msges = ui.GetComponents<UIButtonMessage>();
			foreach (UIButtonMessage msg in msges)
			{
				if (msg.target != target)
				{
					msg.target = target;
				}
			}

			foreach (Transform child in ui.transform)
			{
				setTarget(child.gameObject, target);
			}
		}
    
		/// <summary>
		/// The named-child overloads resolve the child and pass it on; without an add flag they
		/// attach the callback.
		/// </summary>
		public static void setClick(GameObject parent, string name, EventDelegate.Callback func)
		{
			Transform t = UnityUtils.getTransform(parent, name);
			setClick(t.gameObject, func, true);
		}

		public static void setClick(GameObject parent, string name, EventDelegate.Callback func, bool add)
		{
			Transform t = UnityUtils.getTransform(parent, name);
			setClick(t.gameObject, func, add);
		}
		
		public static void setClick(GameObject parent, EventDelegate.Callback func)
		{
			setClick(parent, func, true);
		}

		/// <summary>
		/// A UIEventTrigger is preferred over a UIButton, and with neither the call does nothing.
		/// EventDelegate.Set replaces any click handlers already there, so func is left as the only
		/// one; removing takes out only func.
		/// </summary>
		public static void setClick(GameObject parent, EventDelegate.Callback func, bool add)
		{
			UIEventTrigger trigger = parent.GetComponent(typeof(UIEventTrigger)) as UIEventTrigger;
			if (trigger != null)
			{
				if (add)
				{
					EventDelegate.Set(trigger.onClick, func);
				}
				else
				{
					EventDelegate.Remove(trigger.onClick, func);
				}
			}
			else
			{
				UIButton button = parent.GetComponent(typeof(UIButton)) as UIButton;
				if (button != null)
				{
					if (add)
					{
						EventDelegate.Set(button.onClick, func);
					}
					else
					{
						EventDelegate.Remove(button.onClick, func);
					}
				}
			}
		}

		/// <summary>
		/// Same lookup as setClick, but EventDelegate.Add appends, so earlier click handlers keep
		/// firing as well.
		/// </summary>
		public static void addClick(GameObject parent, EventDelegate.Callback func, bool add = true)
		{
			UIEventTrigger trigger = parent.GetComponent(typeof(UIEventTrigger)) as UIEventTrigger;
			if (trigger != null)
			{
				if (add)
				{
					EventDelegate.Add(trigger.onClick, func);
				}
				else
				{
					EventDelegate.Remove(trigger.onClick, func);
				}
			}
			else
			{
				UIButton button = parent.GetComponent(typeof(UIButton)) as UIButton;
				if (button != null)
				{
					if (add)
					{
						EventDelegate.Add(button.onClick, func);
					}
					else
					{
						EventDelegate.Remove(button.onClick, func);
					}
				}
			}
		}

		/// <summary>
		/// Only a UIEventTrigger is consulted, so an object with just a UIButton gets no release
		/// handler; Set replaces existing release handlers.
		/// </summary>
		public static void setRelease(GameObject parent, EventDelegate.Callback func, bool add)
		{
			UIEventTrigger trigger = parent.GetComponent(typeof(UIEventTrigger)) as UIEventTrigger;
			if (trigger != null)
			{
				if (add)
				{
					EventDelegate.Set(trigger.onRelease, func);
				}
				else
				{
					EventDelegate.Remove(trigger.onRelease, func);
				}
			}

		}

		/// <summary>
		/// True once SceneInit has found a "HUD" object, until Dispose.
		/// </summary>
		public static bool Active
		{
			get
			{
				return (HUD != null);
			}
		}

		/// <summary>
		/// Ratio of the UI root's manual height to the screen height, set when the layer is built;
		/// for example 640 over a 1280-pixel screen gives 0.5. It needs the layer from SceneInit.
		/// </summary>
		public static float CoordAdjustment
		{
			get
			{
				return m_layer.m_coordAdjustment;
			}
		}

		public static Camera UiCam
		{
			get
			{
				return m_layer == null ? null : m_layer.m_uiCam;
			}
		}

		public static GameObject HUD
		{
			get
			{
				return m_hud;
			}
		}

		public static GameObject Windows
		{
			get
			{
				return m_windowsParent;
			}
		}

		public static GameObject ItemCamera()
		{
			return m_itemCamera;
		}

		/// <summary>
		/// Reference counted: from SceneInit's starting count of 1, an enable makes 2, and two
		/// disables then take it to 1 and 0, switching the camera off only at 0; an enable at 0
		/// switches it back on.
		/// </summary>
		public static void enableUiCamera(bool foreground, bool enable)
		{
			var camera = foreground ? m_uiCameraForeground : m_uiCamera;
			// The count is copied into a local and written back to the matching field at the end.
			int refs = foreground ? m_uiCameraForegroundRefs : m_uiCameraRefs;

			if (enable)
			{
				if (refs == 0)
				{
					camera.SetActive(true);
				}
				refs++;
			}
			else
			{
				refs--;
				if (refs == 0)
				{
					if (camera != null)
					{
						camera.SetActive(false);
					}
				}
				else if(refs < 0)
				{
					// Extra disables are clamped back to zero and reported through Logger.Crash
					// rather than kept as a negative count.
					refs = 0;
					Logger.Crash("ui camera refs gone negative " + foreground);
				}
			}

			if (foreground)
			{
				m_uiCameraForegroundRefs = refs;
			}
			else
			{
				m_uiCameraRefs = refs;
			}
		}
		
		/// <summary>
		/// Works like enableUiCamera for the item cameras, whose counts start at zero: two enables
		/// give 1 and 2, the first turning the camera on, and it goes off only when both have
		/// disabled.
		/// </summary>
		public static void enableItemCamera(bool foreground, bool enable)
		{
			var camera = foreground ? m_itemCameraForeground : m_itemCamera;
			int refs = foreground ? m_itemCameraForegroundRefs : m_itemCameraRefs;

			if (enable)
			{
				if (refs == 0)
				{
					camera.SetActive(true);
				}
				refs++;
			}
			else
			{
				refs--;
				if (refs == 0)
				{
					if (camera != null)
					{
						camera.SetActive(false);
					}
				}
				else if (refs < 0)
				{
					refs = 0;
					Logger.Crash("item camera refs gone negative " + foreground);
				}
			}

			if (foreground)
			{
				m_itemCameraForegroundRefs = refs;
			}
			else
			{
				m_itemCameraRefs = refs;
			}
		}

		/// <summary>
		/// The "DynamicLayer" object the Layer adds under the UI root; null before SceneInit or
		/// after Dispose.
		/// </summary>
		public static GameObject DynamicLayer
		{
			get
			{
				return m_layer == null ? null : m_layer.m_dynamicLayer;
			}
		}

		public static GameObject Create(string name)
		{
			return Create(name, ANCHOR_WINDOWS);
		}

		/// <summary>
		/// The template comes from TemplateCache by name and is added as a child through
		/// NGUITools.AddChild.
		/// </summary>
		public static GameObject Create(string name, int anchor)
		{
			GameObject templateObj = TemplateCache.getTemplate(name);
			// The previous instance under this name is destroyed before the new one is recorded;
			// Unity's Destroy takes effect at the end of the frame, so both exist briefly.
			if (anchor == ENSURE_SINGLETON)
			{
				GameObject old;
				if (m_singletons.TryGetValue(name, out old) && old != null)
				{
					GameObject.Destroy(old);
				}
				m_singletons[name] = NGUITools.AddChild(m_windowsParent, templateObj);
				return m_singletons[name];
			}
			GameObject newObj = NGUITools.AddChild(
				anchor == ANCHOR_DYNAMIC ? NGUIUtils.DynamicLayer : m_windowsParent,
				templateObj);

			return newObj;
		}

		/// <summary>
		/// A window placed below or above the other windows.
		/// </summary>
		public static GameObject Create(string name, ELayer layer)
		{
			// Created under the windows parent, then moved to be its first or last child.
			GameObject newObj = Create(name, ANCHOR_WINDOWS);
			if (layer == ELayer.Bottom)
			{
				newObj.transform.SetAsFirstSibling();
			}
			else
			{
				newObj.transform.SetAsLastSibling();
			}
			return newObj;
		}

		/// <summary>
		/// Depth-first over the whole subtree; objects without a UIWidget are passed over, but
		/// their children are still coloured.
		/// </summary>
		public static void SetColor(GameObject target, Color color)
		{
			UIWidget w = target.GetComponent(typeof(UIWidget)) as UIWidget;
			if (w != null)
			{
				w.color = color;
			}
			foreach (Transform kid in target.transform)
			{
				SetColor(kid.gameObject, color);
			}
		}

		/// <summary>
		/// Each type maps to its own prefab path. The object is kept only if the prefab has a
		/// UILabel somewhere; otherwise it is destroyed at once and null is returned.
		/// </summary>
		public static GameObject FloatingText(string text, Transform target, int size, Color color, Vector3 pos, FloatingTextType type)
		{
			GameObject uiObj = null;

			if (type == FloatingTextType.Phazon)
			{
				uiObj = UnityUtils.createUIObject("UI/Game/ResourcePoints");
			}
			else if (type == FloatingTextType.Credits)
			{
				uiObj = UnityUtils.createUIObject("UI/Game/CreditsPoints");
			}
			else if (type == FloatingTextType.XP)
			{
				uiObj = UnityUtils.createUIObject("UI/Combat/HitPoints");
			}
			else if (type == FloatingTextType.Influence)
			{
				uiObj = UnityUtils.createUIObject("UI/Game/InfluencePoints");
			}
			else if (type == FloatingTextType.CriticalHit)
			{
				uiObj = UnityUtils.createUIObject("UI/Game/GenericPoints");
			}
			else if (type == FloatingTextType.HealthPickup)
			{
				uiObj = UnityUtils.createUIObject("UI/Combat/HealthPoints");
			}
		    
		    

			UILabel uiLabel = uiObj.GetComponentInChildren(typeof(UILabel)) as UILabel;
			if (uiLabel == null)
			{
				UnityEngine.Object.DestroyImmediate(uiObj);
				return null;
			}

			// The start position comes from the main camera through convertToScreen, and the added
			// UpdatePosition component receives the same world position; a size of zero keeps the
			// prefab's font size.
			uiObj.transform.localPosition = convertToScreen(pos);
			if (size != 0)
			{
				uiLabel.fontSize = size;
			}

			uiLabel.text = text;

			world.ui.UpdatePosition updatePos = uiObj.AddComponent(typeof(world.ui.UpdatePosition)) as world.ui.UpdatePosition;
			updatePos.Position = pos;

			return uiObj;
		}

		/// <summary>
		/// Treats the first child of grid as the template. Later children are gathered first so the
		/// transform is not changed while it is iterated, then removed with DestroyImmediate so
		/// childCount is already updated for the check below. Returns the template, or null for an
		/// empty grid.
		/// </summary>
		public static GameObject removeAllNonTemplates(UIWidgetContainer grid)
		{
			List<GameObject> toRemove = new List<GameObject>(grid.transform.childCount);
			int i = 0;
			foreach (Transform child in grid.transform)
			{
				if (i > 0)
				{
					toRemove.Add(child.gameObject);
				}
				i++;
			}

			foreach (GameObject child in toRemove)
			{
				UnityEngine.Object.DestroyImmediate(child);
			}

			if (grid.transform.childCount > 0)
			{
				return grid.transform.GetChild(0).gameObject;
			}

			return null;
		}

		/// <summary>
		/// Without a resource index, int.MaxValue marks the value for plain one-decimal formatting.
		/// </summary>
		public static void showInfoBars(GameObject parent, float thisValue, float nextValue, float finalValue, string spriteName, bool showNext)
		{
			showInfoBars(parent, thisValue, nextValue, finalValue, spriteName, showNext, int.MaxValue);
		}

		/// <summary>
		/// Builds the counter text, may shrink the bar values, then hands both to the drawing
		/// overload. The change is a percentage: current 50 and next 60 give 60/50 = 1.2, then 120
		/// - 100 = 20, shown rounded. When thisValue is zero the next value itself stands in as the
		/// difference.
		/// </summary>
		public static void showInfoBars(GameObject parent, float thisValue, float nextValue, float finalValue, string spriteName, bool showNext, int resourceIndex)
		{
			parent.SetActive(true);

			float rawDifference;
			if (thisValue == 0)
			{
				rawDifference = nextValue;
			}
			else
			{
				rawDifference = nextValue / thisValue;
				rawDifference = (rawDifference * 100) - 100;
			}

			// The text shows the next value when showNext is set, else the current one.
			float val = showNext ? nextValue : thisValue;
			string valueStr;
			if (resourceIndex != int.MaxValue)
			{
				valueStr = TextUtils.getResourceString(resourceIndex, val);
			}
			else
			{
				valueStr = TextUtils.DecimalPlaces(val, 1, true);
			}

			string percentStr;
			// With no change the percentage is dropped, and the text is the bare value or, with
			// IS_PERCENT, the value in the percent form.
			if (rawDifference != 0)
			{
				var subs = new Dictionary<string, string>();
				subs.Add("value1", valueStr);
				subs.Add("value2", Mathf.RoundToInt(rawDifference).ToString());
				if (IS_PERCENT)
				{
					percentStr = Localizer.lookup("ui", "genericPercentAndPercent", subs);
				}
				else if(IS_BADPOS)
				{
					percentStr = Localizer.lookup("ui", "mechLoadout_statValuePercentBadPos", subs);
					var foreground = UnityUtils.getTransform(parent, "Foreground Plus");
					UISprite uiSprite = foreground.GetComponent<UISprite>();
					uiSprite.color = new Color(0.9019608f, 0.23529412f, 0.23529412f);
				}
				else
				{
					percentStr = Localizer.lookup("ui", "genericValueAndPercent", subs);
				}
			}
			else
			{
				if (IS_PERCENT)
				{
					percentStr = Localizer.lookup("ui", "genericPercent", Localizer.sub("value", valueStr));
				}
				else
				{
					percentStr = valueStr;
				}
			}

			// The text is already built, so only the bar fills change here. int.MaxValue counts as
			// non-negative, so the default overload is scaled too. With a minimum ratio of 0.1 and
			// next/final at 0.05, mult is (1 - 0.5) times the multiplier.
			if (resourceIndex >= 0 && nextValue < finalValue)
			{
				float ratio = nextValue / finalValue;
				if (ratio <= settings.ClientSettings.ObjectInfoBarMinRatio)
				{
					float mult = (1 - (ratio / settings.ClientSettings.ObjectInfoBarMinRatio)) * settings.ClientSettings.ObjectInfoBarMultiplier;
					thisValue = thisValue * mult;
					nextValue = nextValue * mult;
				}
			}

			showInfoBars(parent, thisValue, nextValue, finalValue, spriteName, percentStr, showNext);
		}

		/// <summary>
		/// Expects children named "Label Counter", "Sprite", "Foreground" and "Foreground Plus",
		/// the last two with UIProgressBar. Fills are the values over finalValue, so 30 and 45 of
		/// 60 give 0.5 and 0.75, and a zero finalValue leaves both empty. Both flags are cleared at
		/// the end, so they apply to one call only.
		/// </summary>
		public static void showInfoBars(GameObject parent, float thisValue, float nextValue, float finalValue, string spriteName, string percentStr, bool showNext)
		{
			parent.SetActive(true);

			setLabel(parent, "Label Counter", percentStr);

			Transform uiSpriteTransform = UnityUtils.getTransform(parent, "Sprite");

			UISprite uiSprite = uiSpriteTransform.gameObject.GetComponent<UISprite>() as UISprite;
			uiSprite.spriteName = spriteName;

			convertResourceIcon(uiSprite);

			Transform[] fgTransforms = new Transform[2];
			fgTransforms[0] = UnityUtils.getTransform(parent, "Foreground");
			fgTransforms[1] = UnityUtils.getTransform(parent, "Foreground Plus");

			UIProgressBar[] barUIs = new UIProgressBar[2];
			barUIs[0] = fgTransforms[0].gameObject.GetComponent(typeof(UIProgressBar)) as UIProgressBar;
			barUIs[1] = fgTransforms[1].gameObject.GetComponent(typeof(UIProgressBar)) as UIProgressBar;

			float firstFill = 0;
			float secondFill = 0;

			if (finalValue != 0)
			{
				firstFill = thisValue / finalValue;
				secondFill = nextValue / finalValue;
			}

			barUIs[0].value = firstFill;
			barUIs[1].value = secondFill;
			IS_PERCENT = false;
			IS_BADPOS = false;
		}

		/// <summary>
		/// First seen local x of each credits icon sprite, so repeated conversions place it at the
		/// same x instead of moving it further each time.
		/// </summary>
		private static Dictionary<UISprite, float> m_creditsIconBaseX = new Dictionary<UISprite, float>();

		/// <summary>
		/// Only the five listed sprite names are handled; any other name leaves the sprite
		/// untouched.
		/// </summary>
		public static void convertResourceIcon(UISprite uiSprite)
		{
			switch (uiSprite.spriteName)
			{
				case "ic_Credits":
					UnityUtils.setButtonResourceIcon(uiSprite.gameObject, 1);
					// The credits icon is nudged 6 units right of its first seen position.
					if (!m_creditsIconBaseX.ContainsKey(uiSprite))
					{
						m_creditsIconBaseX[uiSprite] = uiSprite.transform.localPosition.x;
					}
					uiSprite.transform.localPosition = new Vector3(m_creditsIconBaseX[uiSprite] + 6, uiSprite.transform.localPosition.y, uiSprite.transform.localPosition.z);
					break;
				case "ic_Phazon":
					UnityUtils.setButtonResourceIcon(uiSprite.gameObject, 0);
					break;
				case "ic_Merit":
					UnityUtils.setButtonResourceIcon(uiSprite.gameObject, 2);
					break;
				case "ic_XP":
					UnityUtils.setButtonResourceIcon(uiSprite.gameObject, -20);
					break;
				case "ic_PowerCell":
					UnityUtils.setButtonResourceIcon(uiSprite.gameObject, -3);
					break;
			}
		}


		/// <summary>
		/// Computes the same percentage change as showInfoBars but truncates it with an int cast
		/// instead of rounding, and prints nextValue unformatted. The named bar object must carry
		/// at least two UISlider components, used in order for current then next.
		/// </summary>
		public static void showBars(GameObject parent, string name, string label, float thisValue, float nextValue, float finalValue)
		{
			float rawDifference;
			if (thisValue == 0)
			{
				rawDifference = nextValue;
			}
			else
			{
				rawDifference = nextValue / thisValue;
				rawDifference = (rawDifference * 100) - 100;
			}

			var subs = new Dictionary<string, string>();
			subs.Add("value1", nextValue.ToString());
			subs.Add("value2", ((int)rawDifference).ToString());
			string percentStr = Localizer.lookup("ui:genericValueAndPercent", subs);

			Transform barTransform = UnityUtils.getTransform(parent, name);

			setLabel(barTransform.gameObject, label, percentStr);

			Component[] fgSliders = barTransform.gameObject.GetComponents(typeof(UISlider));

			float firstFill = 0;
			float secondFill = 0;

			if(finalValue != 0)
			{
				firstFill = thisValue / finalValue;
				secondFill = nextValue / finalValue;
			}

			(fgSliders[0] as UISlider).value = firstFill;
			(fgSliders[1] as UISlider).value = secondFill;
		}

		/// <summary>
		/// Uses three UISlider components on bar. When prevValue is zero the first two swap roles:
		/// the first shows thisValue and the second gets zero.
		/// </summary>
		public static void showBars(GameObject parent, GameObject bar, float prevValue, float thisValue, float nextValue, float finalValue)
		{
			Component[] fgSliders = bar.GetComponents(typeof(UISlider));

			if (prevValue != 0)
			{
				(fgSliders[0] as UISlider).value = prevValue / finalValue;
				(fgSliders[1] as UISlider).value = thisValue / finalValue;
				(fgSliders[2] as UISlider).value = nextValue / finalValue;
			}
			else
			{
				(fgSliders[1] as UISlider).value = prevValue / finalValue;
				(fgSliders[0] as UISlider).value = thisValue / finalValue;
				(fgSliders[2] as UISlider).value = nextValue / finalValue;
			}
		}
        

		/// <summary>
		/// Unity's null check also catches a destroyed main camera, so it is fetched again after a
		/// scene change.
		/// </summary>
		public static Vector3 convertToScreen(Vector3 position)
		{
			if (m_mainCamera == null)
			{
				m_mainCamera = Camera.main;
			}

			return convertToScreen(m_mainCamera, position);
		}

		/// <summary>
		/// Maps a world point to UI units centred on the screen, sized by the first UI root's
		/// active height. Viewport 0..1 becomes -1..1, then is scaled by half the virtual size:
		/// with height 640 and aspect 16/9 the width is about 1137.8, so viewport x 0.75 gives 0.5
		/// × 568.9 ≈ 284.4. z keeps the value from WorldToViewportPoint.
		/// </summary>
		public static Vector3 convertToScreen(Camera camera, Vector3 position)
		{
			float h = UIRoot.list[0].activeHeight;
			m_virtualViewport.width = camera.aspect * h;
			m_virtualViewport.height = h;

			Vector3 pos = camera.WorldToViewportPoint(position);
			pos.x = ((pos.x * 2f) - 1.0f);
			pos.x *= m_virtualViewport.width / 2f;
			pos.y = ((pos.y * 2f) - 1.0f);
			pos.y *= m_virtualViewport.height / 2f;

			return pos;
		}

		/// <summary>
		/// The UIScrollView must be on the table object itself.
		/// </summary>
		public static void resetTable(GameObject table)
		{
			UIScrollView sv = table.GetComponent(typeof(UIScrollView)) as UIScrollView;
			sv.ResetPosition();
		}

		/// <summary>
		/// Counts only active children and sets x to -(cellWidth × (count - 1) / 2); with cellWidth
		/// 100 and 3 active children that is -100, half the span between the first and last cell.
		/// </summary>
		public static void centreTable(UIGrid grid)
		{
			int count = 0;
			foreach (Transform kid in grid.transform)
			{
				if (kid.gameObject.activeSelf)
				{
					count++;
				}
			}
			Vector3 pos = grid.transform.localPosition;
			pos.x = -((((float)grid.cellWidth * 0.5f) * count) - (0.5f * (float)(grid.cellWidth)));
			grid.transform.localPosition = pos;
		}

		/// <summary>
		/// Holds the UI camera, the ratio between UI units and screen pixels, and optionally a
		/// runtime "DynamicLayer" panel under the UI root.
		/// </summary>
		private class Layer
		{
			public Camera m_uiCam;
			public GameObject m_dynamicLayer;

			public float m_coordAdjustment;

			public Layer(string camera, bool addDynamic)
			{
				GameObject uiCamObj = GameObject.Find(camera);
				if (uiCamObj == null)
				{
					throw new Exception("No " + camera + " camera found in ui layer");
				}

				m_uiCam = uiCamObj.camera;
				if (m_uiCam == null)
				{
					throw new Exception("No UI camera found in ui layer");
				}

				GameObject uiRootObj = NGUITools.GetRoot(m_uiCam.gameObject);
				if (uiRootObj == null)
				{
					throw new Exception("No root found in ui layer");
				}

				UIRoot uiRoot = uiRootObj.GetComponent(typeof(UIRoot)) as UIRoot;

				// Manual height divided by screen height gives UI units per pixel.
				m_coordAdjustment = uiRoot.manualHeight;
				m_coordAdjustment /= Screen.height;

				if (addDynamic)
				{
					// The new object takes the root's layer and sits at zero offset with unit
					// scale; its panel uses depth -1 and a render queue starting at 2700.
					m_dynamicLayer = new GameObject();
					m_dynamicLayer.name = "DynamicLayer";
					m_dynamicLayer.layer = uiRootObj.layer;

					m_dynamicLayer.transform.parent = uiRootObj.transform;
					m_dynamicLayer.transform.localPosition = Vector3.zero;
					m_dynamicLayer.transform.position = Vector3.zero;
					m_dynamicLayer.transform.localScale = Vector3.one;

					UIPanel panel = m_dynamicLayer.AddComponent(typeof(UIPanel)) as UIPanel;

					panel.depth = -1;
					panel.renderQueue = UIPanel.RenderQueue.StartAt;
					panel.startingRenderQueue = 2700;
				}
			}

			/// <summary>
			/// Casts from the screen point through the UI camera to any distance, keeping only
			/// colliders on the layers in NGUIUtils.m_layerMask.
			/// </summary>
			public bool hit(Vector3 pos, ref System.Object hitObject)
			{
				if (m_uiCam != null)
				{
					Ray ray = m_uiCam.ScreenPointToRay(pos);
					RaycastHit hit;
					if (Physics.Raycast(ray, out hit, float.PositiveInfinity, NGUIUtils.m_layerMask))
					{
						hitObject = hit.collider;
						return true;
					}
				}

				return false;
			}
		}

		private static Dictionary<string, int> gn;

		/// <summary>
		/// Default spring speed of 6.
		/// </summary>
		public static void pan(Transform transform, Vector3 offset)
		{
			pan(transform, offset, 6f);
		}

		/// <summary>
		/// offset is a target local position for the nearest parent panel, not a delta. With no
		/// panel, or an unclipped one, nothing moves; otherwise SpringPanel eases the panel there
		/// at speed.
		/// </summary>
		public static void pan(Transform transform, Vector3 offset, float speed)
		{
			UIPanel panel = NGUITools.FindInParents<UIPanel>(transform);
			if (panel != null)
			{
				if (panel.clipping != UIDrawCall.Clipping.None)
				{
					UIScrollView scrollView = panel.GetComponent<UIScrollView>();

					// If one or the other axis if disabled, we want them to stay where they are
					if (!scrollView.canMoveHorizontally)
						offset.x = panel.cachedTransform.localPosition.x;
					if (!scrollView.canMoveVertically)
						offset.y = panel.cachedTransform.localPosition.y;

					SpringPanel.Begin(panel.cachedGameObject, offset, speed);
				}
			}
		}

		/// <summary>
		/// Normalizes into [-180, 180), so 190 becomes -170 and 180 becomes -180. The sign picks
		/// one of two localized direction words, and isLatitude picks the pair. Digits are then cut
		/// from the decimal text: "168.0249" gives 168° 02' 49", and "12.5" is first padded to
		/// "12.5000", giving 12° 50' 00".
		/// </summary>
		public static string FormatPlanetCoord(float value, bool isLatitude)
		{
			float longDegrees = value;

			// Normalize angle to between -180 and 180.
			while (longDegrees >= 180f)
			{
				longDegrees -= 360f;
			}
			while (longDegrees < -180f)
			{
				longDegrees += 360f;
			}

			string dirStr = string.Empty;
			if (isLatitude)
			{
				if (longDegrees < 0)
				{
					dirStr = Localizer.lookup("meta", "navigation_West");
				}
				else
				{
					dirStr = Localizer.lookup("meta", "navigation_East");
				}
			}
			else
			{
				if (longDegrees < 0)
				{
					dirStr = Localizer.lookup("meta", "navigation_South");
				}
				else
				{
					dirStr = Localizer.lookup("meta", "navigation_North");
				}
			}

			longDegrees = Mathf.Abs(longDegrees);

			// Pad with extra zeros to make it at least this long.
			string valueStr = longDegrees.ToString(CultureInfo.InvariantCulture); //eg. 168.0249
			if (!valueStr.Contains(".")) 
			{
				valueStr += ".0000";
			}
			else 
			{
				// Pads until four digits follow the point so both Substring calls below stay in
				// range; digits beyond the fourth are ignored.
				while (valueStr.Length < (valueStr.IndexOf(".") + 5)) 
				{
					valueStr += "0";
				}
			}

			int decIndex = valueStr.IndexOf(".");
			string degree = valueStr.Substring(0, decIndex); // Get number before the decimal.
			string minutes = valueStr.Substring(decIndex + 1, 2); // Get the first two numbers after the decimal.
			string seconds = valueStr.Substring(decIndex + 3, 2); // Then the next two.

			return dirStr + " " + degree + "° " + minutes + "' " + seconds + "\"";
		}

		/// <summary>
		/// The material is instantiated so each line owns its own copy, and the mesh starts empty
		/// and marked dynamic for the caller to fill and update.
		/// </summary>
		public static GameObject CreateLabelLine(string materialName)
		{
			GameObject go = new GameObject("LabelLine");
			(go.AddComponent(typeof(MeshRenderer)) as MeshRenderer).material = (Material)UnityEngine.Object.Instantiate(MaterialCache.getMaterial(materialName));
			go.layer = LayerMask.NameToLayer("UI");
			MeshFilter f = go.AddComponent(typeof(MeshFilter)) as MeshFilter;
			Mesh m = new Mesh();
			m.MarkDynamic();
			f.mesh = m;
			return go;
		}

		/// <summary>
		/// Null for zero or less, "!" above 99, else the number itself: 100 gives "!", 42 gives
		/// "42".
		/// </summary>
		public static string getBadgeText(int count)
		{
			if (count <= 0) return null;
			if (count > 99) return "!";
			return count.ToString();
		}

		/// <summary>
		/// Converts the count directly, so zero shows as "0" and the badge stays visible, unlike
		/// text from getBadgeText.
		/// </summary>
		public static void SetBadge(GameObject parent, string badge, int count)
		{
			SetBadge(parent, badge, count.ToString());
		}

		/// <summary>
		/// A missing badge, label object or UILabel makes the call return quietly; null or empty
		/// text hides the badge.
		/// </summary>
		public static void SetBadge(GameObject parent, string badge, string text)
		{
			Transform badgeTrans = UnityUtils.getTransform(parent, badge);
			if (badgeTrans == null)
			{
				return;
			}

			if (string.IsNullOrEmpty(text))
			{
				badgeTrans.gameObject.SetActive(false);
				return;
			}

			badgeTrans.gameObject.SetActive(true);

			Transform labelTrans = UnityUtils.getTransform(badgeTrans.gameObject, "Label");
			if (labelTrans == null)
			{
				return;
			}

			UILabel label = labelTrans.GetComponent<UILabel>();
			if (label == null)
			{
				return;
			}

			label.text = text;
		}

		/// <summary>
		/// Returns quietly when the named object or its UISprite is missing.
		/// </summary>
		public static void setSprite(GameObject parent, string spriteObjectName, string spriteName)
		{
			Transform t = UnityUtils.getTransform(parent, spriteObjectName);
			if (t == null)
			{
				return;
			}

			UISprite c = t.GetComponent<UISprite>();
			if (c == null)
			{
				return;
			}

			c.spriteName = spriteName;
		}
	}
}
