/*
 * Shows a single unlocked item as a turning 3D model with its name, type and a header. Create
 * spawns the Unlocked UI and stores the item, the close callback, a screen to return to and the
 * nuke flag. Start builds the model and turns the scene lights off. OnDestroy disposes the lights,
 * the model and the item camera. Continuing either destroys or reactivates the stored screen, then
 * runs the callback.
 */
using System.Collections.Generic;
using Engine;
using Engine.audio;
using settings;
using UnityEngine;
using utils;

namespace world.ui
{
	public class UnlockController : MonoBehaviour
	{
		public delegate void OnEvent();
		
		private List<GameObject> m_displayObjects;
		private GameObject m_levelupScreen;
		protected settings.ObjectTemplate m_item;
		private ObjectLocalRotator m_rotator;
		protected UnlockController.OnEvent m_onClosed;
		/// <summary>
		/// When true, continuing destroys m_levelupScreen; when false, it is shown again.
		/// </summary>
		private bool m_nuke;
		private SceneLights m_sceneLights;
		
		public static void Create(GameObject levelupScreen, ObjectTemplate item, OnEvent onClosed, bool nuke) {
			GameObject obj = NGUIUtils.Create("UI/Game/Unlocked", 1);
			UnlockController script = obj.AddComponent<UnlockController>();
			script.m_levelupScreen = levelupScreen;
			script.m_item = item;
			script.m_onClosed = onClosed;
			script.m_nuke = nuke;
			NGUIUtils.setTarget(obj, obj);
		}
		
		protected virtual void Start() {
			UnityUtils.convertStrings(gameObject);
			NGUIUtils.setClick(gameObject, "Button", new EventDelegate.Callback(onContinue));
			
			NGUIUtils.enableItemCamera(false, true);
			
			m_rotator = new ObjectLocalRotator();
			Transform panel = UnityUtils.getTransform(gameObject, "Panel");
			
			string name = null;
			bool pristine = false;
			string meshTemplate = ObjectTemplate.getTemplateDisplayName(m_item, ref name, ref pristine);
			GameObject display = UnityUtils.createDisplayObject(panel, meshTemplate, m_item.DisplayScale * ClientSettings.UnlockItemScale);
			UnityUtils.SetLayer(display, NGUIUtils.LAYER_UI_OBJECT);
			if (m_item is ComponentTemplate) {
				display.transform.localPosition = ClientSettings.UnlockComponentOffset;
			} else {
				display.transform.localPosition = ClientSettings.UnlockObjectOffset;
			}
			if (pristine) {
				UnityUtils.setMode(display, "Pristine");
			}
			
			m_displayObjects = new List<GameObject>(1);
			m_displayObjects.Add(display);
			
			NGUIUtils.setLabel(gameObject, "Label Header", this.getHeader());
			NGUIUtils.setLabel(gameObject, "Label Name", name);
			NGUIUtils.setLabel(gameObject, "Label Type", m_item.Desc);
			
			// OnDestroy disposes this without a null check, so it relies on Start having run.
			this.m_sceneLights = new SceneLights();
			this.m_sceneLights.enableSceneLights(false);
		}
		
		private void OnDestroy() {

			this.m_sceneLights.dispose();
			this.m_sceneLights = null;
			
			NGUIUtils.enableItemCamera(false, false);
			UnityUtils.clearObjects(m_displayObjects);
			m_displayObjects = null; 
			m_levelupScreen = null;
			m_item = null;
			m_rotator = null;
			m_onClosed = null;
		}
		
		private void Update() {
			m_rotator.update(m_displayObjects);
		}
		
		/// <summary>
		/// The header's type comes from the item's tab when it has one, the mech-slot text for
		/// mechSlotUnlock01, and the component-slot text for anything else.
		/// </summary>
		protected virtual string getHeader() {
			
			string type = null;
			if (m_item.Tab != null) {
				type = settings.Settings.getTabType(m_item.Tab);
			} else if (m_item.Id == "mechSlotUnlock01") {
				type = Localizer.lookup("objects:type_mechSlot", null);
			} else {
				type = Localizer.lookup("objects:type_componentSlot", null);
			}
			
			return Localizer.lookup("ui:unlock_header", Localizer.sub("value", type));
		}
		
		protected virtual string getSubHeader(string name) {
			return Localizer.lookup("ui:unlock_subHeader", Localizer.sub("value", name));
		}
		
		/// <summary>
		/// Destroy waits until later in the frame, so the rest of this method still runs and
		/// m_onClosed is read before OnDestroy clears it.
		/// </summary>
		protected virtual void onContinue() {
			Destroy(gameObject);
			if (m_levelupScreen != null) { 
				if (m_nuke) { 
					Destroy(m_levelupScreen);
				} else {
					m_levelupScreen.SetActive(true);
				}
			} 
			
			if (this.m_onClosed != null) {
				this.m_onClosed();
			}
		}
	}
}
