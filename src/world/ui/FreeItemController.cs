/*
 * Reuses the rank-up celebration screen to announce a free item. Create loads the prefab, attaches
 * this controller and stores the component template for the item. Start hides the shield and shows
 * a display mech with a fixed two-part loadout that animates in move mode. The rank numbers are
 * skipped. Accepting applies the pending item to the home player's inventory, disposes the blurred
 * background, destroys the screen and asks the world to set its starting layer.
 */
using System.IO;

using UnityEngine;
using units;
using settings;
using utils;

namespace world.ui
{
	public class FreeItemController : CommandRankCelebrationController
	{
		private ComponentTemplate m_template;

		public static void Create(string item)
		{
			GameObject parent = 
				NGUIUtils.Create("UI/Game/RankUp", 1);
			FreeItemController ctrl = parent.AddComponent<FreeItemController>();
			// Body and OnAcceptCelebration both read this template, so the controller depends on
			// Create having set it.
			ctrl.m_template = ComponentTemplate.ComponentTemplates[item];
		}

		protected override void Start ()
		{
			base.Start ();
			Transform shield = UnityUtils.getTransform(base.gameObject, "Shield");
			shield.gameObject.SetActive(false);
			MechTemplate tmpl = MechTemplate.Templates["mech01_01"];
			GameObject mech = 
				UnitFactory.createDisplayMech(tmpl, gameObject, 1f);
			mech.transform.localPosition = new Vector3(0f, -160f, -100f);
			mech.transform.localRotation = Quaternion.Euler(15f, -150f, 8f);
			mech.transform.localScale = Vector3.one * 100f;
			string[] components = new string[]
			{
				"weapon_AC_01",
				"missileskin04"
			};
			MechTemplate.applyLoadout(components, tmpl, mech);
			MechAnimController ctrl = mech.GetComponent<MechAnimController>();			
			ctrl.InitialMode = MechAnimController.EMode.Move;
		}

		protected override void createCommandRankNumbers()
		{

		}

		protected override string Header
		{
			get{return Localizer.lookup("notices", "freeItemHeader", null);}
		}

		protected override string Body
		{
			get{return Localizer.lookup("notices", "freeItemBody", Localizer.sub("value", m_template.Name));}
		}

		protected override void OnAcceptCelebration()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			player.applyPendingInventory(m_template.Id);

			disposeBlurredBackground();
			Destroy(gameObject);
			WorldDispatcher.instance.OnSetStartingLayer();
		}
	}

}
