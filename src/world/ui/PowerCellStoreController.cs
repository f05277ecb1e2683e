using UnityEngine;
using utils;
using UI;
using Engine;
using System.Collections.Generic;
using settings;
using world.ui.mechbay;

namespace world.ui
{
	/// <summary>
	/// This is a controller class that creates and controls the Power Cell Store screen.
	/// </summary>
	public class PowerCellStoreController: MonoBehaviour
	{
		private GameObject m_blurredBackground;
		private PlayerHud m_playerHud;
		private ProcessManager.Callback m_onBackFurther;

		/// <summary>
		/// This is the static creator function for a controller for the Power Cell Store screen.
		/// </summary>
		public static void Create()
		{
			GameObject go = NGUIUtils.Create("UI/Game/RepairDrones", 1);
			go.transform.localPosition = new Vector3(0f, 0f, -100f);
			go.AddComponent<PowerCellStoreController>();
			UnityUtils.SetLayer(go, NGUIUtils.LAYER_UI);
		}

		public static void CreateDeliveryNotification(System.Int32 seconds)
		{
			// Each notification type uses one fixed key, so scheduling replaces any pending alert
			// of that type.
			CreateNotification(seconds, (int)Platform.NotificationsManager.NotificationType.PowerCellsDelivered, "PowerCellsDelivered");
		}

		public static void CreateAllChargedNotification(System.Int32 seconds)
		{
            CreateNotification(seconds, (int)Platform.NotificationsManager.NotificationType.PowerCellsCharged, "PowerCellsAllCharged");
		}

		private static void CreateNotification(System.Int32 seconds, int type, string locale)
		{
			// The pending notification with the same key is removed first, so at most one alert
			// per type is ever queued.
			Platform.NotificationsManager.RemoveLocalNotification(Platform.NotificationsManager.getKey(type, string.Empty, 0));
			Platform.NotificationsManager.ScheduleLocalNotification(Localizer.lookup("notifications", locale, null), (int)seconds, Platform.NotificationsManager.getKey(type, string.Empty, 0), true);
		}

		void Start()
		{
			// The blur is built over the mech bay screen. The store's own object is excluded
			// below, so only what lies behind it is blurred.
			m_blurredBackground = BlurredBackBufferDeferred.Create(MechBayController.Instance.Screen);
			BlurredBackBufferDeferred script = m_blurredBackground.GetComponent<BlurredBackBufferDeferred>();
			script.Parent = gameObject.transform;
			script.Depth = 0;
			script.Position = 0f;
			
			script.AddCamera(MechBayController.Instance.additionalCameras());
			script.AddCamera(NGUIUtils.UiCam);
			
			UnityUtils.SetLayer(m_blurredBackground, NGUIUtils.LAYER_FOREGROUND);
			
			script.ExcludeFromBlur(gameObject);
			
			useGUILayout = false;
			
			NGUIUtils.enableItemCamera(true, true);
			
			NGUIUtils.setClick(gameObject, "Button Close", onClose);
			NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("ui", "mechRepair_header"));

			m_playerHud =  new PlayerHud(gameObject, false, false);			
			
			// Add items.
			addItems();

			UI.UIDispatcher.fullScreenOpened();
			
			// Menu Back Hook
			m_onBackFurther = ProcessManager.setOnBack(onBackButton);
		}
		
		void OnDestroy()
		{
			BlurredBackBufferDeferred.Dispose(m_blurredBackground);
			m_blurredBackground = null;

			m_playerHud.dispose ();
			m_playerHud = null;
			
			// this is required on iOS platform.
			NGUIUtils.enableItemCamera(true, false);				
		}

		/// <summary>
		/// Listeners are notified only when set, and the store closes after every successful
		/// purchase.
		/// </summary>
		public void cellsPurchased()
		{
			if (UIDispatcher.Instance.OnMechPowerCellRechargeComplete != null)
			{
				UIDispatcher.Instance.OnMechPowerCellRechargeComplete(null);
			}
			if(UIDispatcher.Instance.OnUpdatePlayerUI != null)
			{
				UIDispatcher.Instance.OnUpdatePlayerUI();
			}
			onClose();
		}
		
		void onClose()
		{
			// Generic close delegate.
			Destroy(gameObject);
			
			// Menu Back Hook
			ProcessManager.onBack = m_onBackFurther;
			m_onBackFurther = null;
		}
		
		void onBackButton(object data)
		{
			onClose();
		}

		/// <summary>
		/// This method fills the table with the templated records for Power Cells.
		/// </summary>
		void addItems()
		{
			// Iterate through template data.
			Transform t = UnityUtils.getTransform(gameObject, "Scroll View");
			t = UnityUtils.getTransform(t.gameObject, "Table");

			List<settings.ObjectTemplate> items = new List<settings.ObjectTemplate>();
			foreach(KeyValuePair<string, settings.ObjectTemplate> template in settings.ObjectTemplate.Templates)
			{				
				// Only interested in certain subset of templates.
				if(template.Value is settings.PowerCellsTemplate && utils.CostUtils.nonZeroIndex(template.Value.Cost()) >= 0)
				{
					items.Add(template.Value);
				}
			}

			// Make enough copies and then iterate through this collection and assign the template records.
			for(int i = 1; i < items.Count; i++)
			{
				utils.UnityUtils.copy (t.GetChild (0).gameObject);
			}
			int idx = 0;
			foreach(settings.ObjectTemplate template in items)
			{
				// Items are matched to table children by position, in the order the templates were
				// enumerated.
				PowerCellItem item = new PowerCellItem(t.GetChild(idx++).gameObject, template, this);
			}

			// Refit table with new visible objects.
			UITable table = t.GetComponent<UITable> ();
			table.Reposition ();
		}
	}
}
