/*
 * A wall painting mode menu whose state lives in static fields: STYLE selects place, erase or map
 * moving, and TYPE holds the root id of the selected wall chain, which WallContextMenu also
 * writes. Start chooses the initial wall, hides the HUD and subscribes to wall changes before
 * base.Start runs. It then places a 3D model of each available wall template on that template's
 * button. Clicking a template switches to placing that chain. Erase all returns every wall on the
 * grid to inventory after a yes/no popup. OnDestroy resets the statics and restores the HUD.
 */
using System.Collections.Generic;
using UnityEngine;
using Json = System.Collections.Generic.Dictionary<string, object>;
using utils;
using Engine.Patterns.Subscription;
using UI;
using settings;

namespace world
{
    public class WallPaintingContextMenu : ContextMenuController
	{
		public const int STYLE_PLACE = 0; // normal wall placement
		public const int STYLE_ERASE = 1; // wall removal
		public const int STYLE_MOVE = 2; // moving the map

		private const string ACTION_ERASE = "ui:wallErase";
		private const string ACTION_ERASE_ALL = "ui:wallEraseAll";
		private const string ACTION_EXIT = "ui:exit";

		public static int STYLE = WallPaintingContextMenu.STYLE_PLACE; // normal wall placement

		public static string TYPE;
		/// <summary>
		/// This is a one-shot request that the next Start consumes and clears.
		/// </summary>
		public static string STARTING_TYPE;

		private List<GameObject> m_walls;
		private List<settings.ObjectTemplate> m_availableWalls;
		/// <summary>
		/// Remembers whether the HUD was visible, so OnDestroy reshows it only in that case.
		/// </summary>
		private bool m_hudActive;

		public WallPaintingContextMenu ()
		{

		}

		protected override void Start()
		{
			m_walls = new List<GameObject>();
			m_availableWalls = Player.getPlayer(UserSerialization.ELocation.Home).getAvailableWalls();
			STYLE = WallPaintingContextMenu.STYLE_PLACE; // normal wall placement

			// Without a request, the first available wall is used, so the list must not be empty.
			// With a request, the first wall whose root matches is chosen. If none matches,
			// Template and TYPE keep their earlier values.
			if(STARTING_TYPE == null)
			{
				Template =  m_availableWalls[0];
				TYPE = settings.UpgradeMatrix.getRoot(Template.Id);
			}else
			{
				foreach(ObjectTemplate item in m_availableWalls)
				{
					if(settings.UpgradeMatrix.getRoot(item.Id) == STARTING_TYPE)
					{
						Template = item;
						TYPE = STARTING_TYPE;
						break;
					}
				}
				STARTING_TYPE = null;
			}

			NGUIUtils.enableItemCamera(false, true);

			UIDispatcher.Instance.OnWallsChanged += onWallsChanged;

			m_hudActive = NGUIUtils.HUD.activeSelf;
			if(m_hudActive)
				NGUIUtils.HUD.SetActive(false);

			// The base start runs only after m_availableWalls and Template are set. The loop below
			// expects a button for each template id.
			base.Start();

			foreach(ObjectTemplate template in m_availableWalls)
			{
				GameObject button = getButton(template.Id);
				GameObject wall = UnityUtils.createDisplayObject(button.transform, template.Template, 32);
				UnityUtils.SetLayer(wall, NGUIUtils.LAYER_UI_OBJECT);
				// Each model is parented to its button at local origin, on the UI object layer,
				// with a fixed tilt.
				wall.transform.localRotation = Quaternion.Euler (-17f, -53f, 20f);
				wall.transform.localPosition = new Vector3 (0f, 0f, 0f);
				m_walls.Add(wall);
			}

			updateHighlight();
		}

		/// <summary>
		/// Template ids double as action names, which is how getLabel, getSprite and handleClick
		/// recognise them through the template table.
		/// </summary>
		protected override string[] getOptions()
		{
			List<string> list = new List<string>{ACTION_MOVE, ACTION_ERASE};
			foreach(ObjectTemplate template in m_availableWalls)
			{
				list.Add(template.Id);
			}

			list.Add(ACTION_ERASE_ALL);
			list.Add(ACTION_EXIT);
			updateTitle();

			return list.ToArray();
		}

		protected override bool EnableToggle
		{
			get{return true;}
		}

		protected override void OnDestroy ()
		{
			// The statics are reset so the next session starts in placement mode with no selected
			// type.
			TYPE = null;
			STYLE = STYLE_PLACE;
			NGUIUtils.enableItemCamera(false, false);

			UIDispatcher.Instance.OnWallsChanged -= onWallsChanged;

			
			UnityUtils.clearObjects(m_walls);

			m_walls = null;


			if(m_hudActive)
				NGUIUtils.HUD.SetActive(true);

			base.OnDestroy ();
		}

		protected override string getLabel (string action)
		{
			// A template id is labelled with the template's name, and getSprite returns null for
			// it, so no icon is set.
			if(ObjectTemplate.Templates.ContainsKey(action))
			{
				return ObjectTemplate.Templates[action].Name;
			}
			else if(action == ACTION_MOVE)
				return base.getLabel("ui:wallMove");

			return base.getLabel (action);
		}

		protected override string Title
		{
			get
			{
				// Both counts use the root id in TYPE, so the title needs TYPE to be a key of the
				// template table.
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);

				int count = player.inventoryCount(TYPE);
				int placedCount = WallManager.Instance.countWalls(TYPE);

				ObjectTemplate template = ObjectTemplate.Templates[TYPE];

				Dictionary<string, string> @params = new Dictionary<string, string>{{"value", template.Name},
					{"placed", placedCount.ToString()}, {"owned", count.ToString()}
				};

				return Localizer.lookup("ui:wallPaint_title", @params);
			}
		}

		protected override string getSprite(string name)
		{
			if(ObjectTemplate.Templates.ContainsKey(name))
				return null;

			if(name == ACTION_ERASE_ALL)
				return "ic_Remove";
			else if(name == ACTION_EXIT)
				return "ic_Cancel";
			else if(name == ACTION_ERASE)
				return "ic_Remove";

			return base.getSprite(name);
		}

		protected override string BackAction
		{
			get{return ACTION_EXIT;}
		}

		private void exitPanningMode()
		{
			if(WorldDispatcher.instance != null && WorldDispatcher.instance.OnWallCameraMove != null)
				WorldDispatcher.instance.OnWallCameraMove(false);
		}
		protected override bool handleClick(string action)
		{
			// Selecting a template stores its chain root as TYPE but keeps the exact template,
			// which updateHighlight uses to find the button.
			if(ObjectTemplate.Templates.ContainsKey(action))
			{
				STYLE = STYLE_PLACE;
				TYPE = settings.UpgradeMatrix.getRoot(action);
				Template = ObjectTemplate.Templates[action];
				updateTitle();
				exitPanningMode();
				return true;
			}else if(action == ACTION_EXIT)
			{
				WorldInstance.LayerManager.removeAll();
				WorldInstance.LayerManager.addLayer(new combat.Idle());
				Platform.Achievements.report();
				return false;
			}else if(action == ACTION_ERASE)
			{
				STYLE = STYLE_ERASE;
				exitPanningMode();
				return true;
			}else if(action == ACTION_ERASE_ALL)
			{
				// The style goes back to placement here. Walls are removed only if onPopupConfirm
				// receives Yes.
				STYLE = STYLE_PLACE;
				Engine.PopupLayer popup = new Engine.PopupLayer(Localizer.lookup ("ui", "wallEraseAllConfirm"),
                    Engine.PopupLayer.EType.YesNo, onPopupConfirm, null);
				popup.Icon = "ic_Remove";
				popup.AdditionalCameras.Add(NGUIUtils.UiCam);
				Engine.LayerManager.Current.addLayer(popup);

				exitPanningMode();
				return true;
			}else if(action == ACTION_MOVE)
			{
				STYLE = STYLE_MOVE;

				if(WorldDispatcher.instance.OnWallCameraMove != null)
					WorldDispatcher.instance.OnWallCameraMove(true);

				return true;
			}
			return base.handleClick(action);
		}

		private void onPopupConfirm(Engine.PopupLayer.EResult result, object data)
		{
			if(result == Engine.PopupLayer.EResult.Yes)
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				bool changed = false;
				// Scans a fixed 95 by 95 grid. Each removed wall goes back into inventory under
				// the id the wall manager reports. The save and the server sync happen once, and
				// only if at least one wall was removed.
				for(int y = 0; y < 95; ++y)
					for(int x = 0; x < 95; ++x)
					{
						string id = null;
						if(WallManager.Instance.removePossibleWallFromWorld(x, y, ref id))
						{
							player.addToInventory(id, 1);
							changed = true;
						}
					}

				if(changed)
				{
					UserSerialization.save();
					rpc.World.walls(WallManager.Instance.serializeWalls(), WallManager.Instance.serializeDestroyedWalls());
				}
			}
			// The title and highlight refresh whether the answer was Yes or No.
			updateTitle();
			updateHighlight();
		}

		private void onWallsChanged()
		{
			updateTitle();
		}

		private void updateHighlight()
		{
			// Sets the toggle on the button of the current Template's id to true.
			GameObject button = getButton(Template.Id);
			UIToggle toggle = button.GetComponent<UIToggle>();
			toggle.value = true;

		}
	}
}
