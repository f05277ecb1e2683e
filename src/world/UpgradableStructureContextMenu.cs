/*
 * A context menu for home structures that can be upgraded. getOptions lists info, move and sell,
 * and adds upgrade only when the upgrade matrix names a different next template. That same check
 * stores in m_canUpgrade whether the home player can buy the upgrade now, and addActions reads it
 * to light the button's ready sprite. Choosing upgrade opens an info layer built with the
 * onPreUpgrade and onUpgrade callbacks. onUpgrade informs the server and replaces the structure
 * object with one built from the next template at the same position and rotation. It then either
 * finishes the new structure at once or starts it as an upgrade in progress.
 */
using System.Collections.Generic;
using UnityEngine;
using Json = System.Collections.Generic.Dictionary<string, object>;
using utils;
using settings;
using units.states;
using Engine.Patterns.Subscription;
using units;
using rpc;
using Player = world.Player;
using Tutorial = settings.Tutorial;
using world.ui;

namespace world
{
	public class UpgradableStructureContextMenu : ContextMenuController
	{
		public const string ACTION_UPGRADE = "ui:upgrade";

		/// <summary>
		/// This field holds the last value stored by canUpgrade through shouldAddUpgradeOption. It
		/// is true only when a next template exists and the home player's canUpgrade returns
		/// Success for it.
		/// </summary>
		private bool m_canUpgrade;
		
		public UpgradableStructureContextMenu()
		{
		}

		protected override string[] getOptions()
		{
			List<string> list = new List<string>{
				ACTION_INFO,
				ACTION_MOVE,
				ACTION_SELL,
			};

			if(shouldAddUpgradeOption())
				list.Add(ACTION_UPGRADE);
			
			return list.ToArray();
		}

		protected override void addActions()
		{
			base.addActions();

			// The base actions are added first, so the upgrade button is looked up after the
			// buttons are built.
			if(m_canUpgrade)
			{
				GameObject button = getButton(ACTION_UPGRADE);
				Transform spriteAvailable = UnityUtils.getTransform(button, "Sprite Ready");
				spriteAvailable.gameObject.SetActive(true);
			}
		}

		protected override bool handleClick(string action)
		{
			if(action == ACTION_UPGRADE)
			{
				// The next id comes from the same upgrade matrix that decided whether the option
				// was shown.
				string nextId = settings.UpgradeMatrix.getNext(Template.Id);
				ObjectTemplate nextTemplate = settings.ObjectTemplate.Templates[nextId];
				UpgradeInfoLayer layer = new UpgradeInfoLayer(Target, Template, nextTemplate,
				                                              onPreUpgrade,
				                                              onUpgrade,
				                                              utils.NGUIUtils.LAYER_UI);
				foreach(Transform icon in GetAll3DIcons())
				{
					layer.DisabledObjects.Add(icon.gameObject);
				}
				layer.AdditionalCameras.Add(NGUIUtils.UiCam);
				Engine.LayerManager.Current.addLayer(layer);
				return true;
			}

			return base.handleClick(action);
		}

		protected override string getSprite(string name)
		{
			if(name == ACTION_UPGRADE)
				return "ic_Upgrade";

			return base.getSprite(name);
		}

		protected virtual void onPreUpgrade(GameObject target, ObjectTemplate nextTemplate, bool instant)
		{
			StateUtils.collect(target);
		}

		protected virtual void onUpgrade(GameObject target, ObjectTemplate nextTemplate, bool instant)
		{
			// A null template leaves the structure untouched.
			if(nextTemplate == null)
				return;

			// The game id is read before the object is destroyed because it is needed both for the
			// server call and to give the replacement the same id.
			int id = Engine.ObjectManager.instance.getGameId(target.GetInstanceID());

			// One server timestamp is used for the rpc call and, as the sole element of args, for
			// the new structure's init message.
			long now = TimeUtils.getServerTime();
			rpc.World.upgrade(id, instant, now);

			Vector3 position = target.transform.position;
			Quaternion rotation = target.transform.rotation;
			Engine.ObjectManager.instance.destroy(target, true);

			GameObject newStructure = UnitFactory.CreateHomeStructure(nextTemplate.Id, id, position, rotation);
			Platform.Achievements.report();

			string[] args = new string[]{now.ToString()};
			// An instant upgrade is handled as a finished build. The tutorial is notified, effects
			// and sound are played, and a new menu of this same subclass opens on the new object.
			// Otherwise the object is sent onUpgradeInit instead.
			if(instant)
			{
				settings.Tutorial.built(newStructure);
				newStructure.SendMessage("onNewPlayerInit", args, SendMessageOptions.DontRequireReceiver);
				TemplateState.playUpgradeFX(nextTemplate, newStructure);
				TemplateState.playUpgradeSFX();
				ContextMenuController.Create(newStructure, nextTemplate, GetType());
			}else
			{
				createNotifications(newStructure.GetInstanceID());
				newStructure.SendMessage("onUpgradeInit", args, SendMessageOptions.DontRequireReceiver);
			}
		}

		private void onCancelUpgrade(object data)
		{

		}

		protected virtual bool shouldAddUpgradeOption()
		{
			return canUpgrade(Template.Id, ref m_canUpgrade);
		}

		/// <summary>
		/// Returns true whenever an upgrade path exists, even if the player cannot afford it. The
		/// now flag reports separately whether the purchase would succeed. If getNext returns null
		/// or the same id, the result is false and now is false.
		/// </summary>
		public static bool canUpgrade(string id, ref bool now)
		{
			now = false;

			string nextId = settings.UpgradeMatrix.getNext(id);

			if(nextId == null || nextId == id)
				return false;

			ObjectTemplate nextTemplate = settings.ObjectTemplate.Templates[nextId];
			if(Player.getPlayer(UserSerialization.ELocation.Home).canUpgrade(nextTemplate) == Player.EBuyResult.Success)
				now = true;
	
			return true;
		}

		private void createNotifications(int id)
		{
			// Uses this menu's Template, which is the pre-upgrade one, together with the instance
			// id of the new object.
			if(CapTemplate.isCapObject(Template))
			{
				StateUtils.createCapStructureUpgradedNotification(Template, id);
			}
		}
	}
}
