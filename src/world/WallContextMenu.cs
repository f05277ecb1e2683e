/*
 * A menu for a wall segment. If the wall manager reports the wall's grid cell destroyed, it offers
 * only info and repair. An intact wall gets info, move, paint mode and possibly upgrade. Wall
 * types are tracked by the root id of their upgrade chain, read in Start, and handed to the
 * painting menu through its static TYPE. An upgrade applies to the wall type as a whole. It puts
 * one of the new template into inventory, tells the server to upgrade walls of the current
 * template, refreshes the wall manager and adds a wall upgrade layer.
 */
using System.Collections.Generic;
using UnityEngine;
using Json = System.Collections.Generic.Dictionary<string, object>;
using utils;
using settings;
using world.wall;
using world.repair;

namespace world
{
	public class WallContextMenu : UpgradableStructureContextMenu
	{
		private const string ACTION_PAINT = "ui:paintMode";
		private const string ACTION_REPAIR = "ui:repair";

		private string m_id;

		public WallContextMenu()
		{
			
		}

		protected override void Start()
		{
			base.Start ();

			m_id = settings.UpgradeMatrix.getRoot(Template.Id);
		}

		protected override string[] getOptions()
		{
			List<string> list = new List<string>{ACTION_INFO};

			bool isBroken = false;
			if(Target != null)
			{
				Vector3 pos = Target.transform.position;
				// The position is truncated to integer grid coordinates using x and z. For
				// example, a wall at (12.7, 0, 4.2) checks cell 12, 4.
				if(WallManager.Instance.isDestroyed((int)pos.x, (int)pos.z))
				{
					isBroken = true;
					list.Add(ACTION_REPAIR);
				}
			}

			if(!isBroken)
			{
				list.Add(ACTION_MOVE);
				list.Add(ACTION_PAINT);
				if(shouldAddUpgradeOption())
					list.Add(ACTION_UPGRADE);
			}

			return list.ToArray();
		}

		protected override string getSprite(string name)
		{
			if(name == ACTION_PAINT)
				return "ic_Wall";
			else if(name == ACTION_REPAIR)
				return "ic_Repair";
			
			return base.getSprite(name);
		}

		protected override bool handleClick(string action)
		{
			if(action == ACTION_PAINT)
			{
				// TYPE receives the chain's root id, not the exact upgraded template id.
				WallPaintingContextMenu.TYPE = m_id;
				Base.CreateWallPaintingLayers();

				return true;
			}else if(action == ACTION_MOVE)
			{
				WallPaintingContextMenu.TYPE = m_id;

				// Moving clears every layer before adding the wall move layer.
				Engine.LayerManager.Current.removeAll();
				Engine.LayerManager.Current.addLayer(new WaitForWallMove(Target));

				return false;
			}else if(action == ACTION_REPAIR)
			{
				Repair.startRepair();
				return false;
			}

			bool retVal = base.handleClick(action);

			// The base handler still runs and opens the upgrade info layer, but this menu reports
			// false instead of the base's true.
			if(action == ACTION_UPGRADE)
				return false;

			return retVal;
		}

		/// <summary>
		/// The base collect step is replaced with nothing for walls.
		/// </summary>
		protected override void onPreUpgrade(GameObject target, settings.ObjectTemplate nextTemplate, bool instant)
		{
		}

		protected override void onUpgrade(GameObject target, settings.ObjectTemplate newTemplate, bool instant)
		{
			if(newTemplate == null)
				return;

			Player player = Player.getPlayer(UserSerialization.ELocation.Home);

			player.addToInventory(newTemplate.Id, 1);

			UserSerialization.save();
			rpc.World.upgrade_walls(Template.Id, instant);

			WallManager.Instance.updateWallTemplate();

			Engine.LayerManager.Current.addLayer(new world.wall.WallUpgrade(m_id));
		}
	}
}
