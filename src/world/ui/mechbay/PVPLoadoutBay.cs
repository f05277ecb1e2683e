/*
 * Runs the PvP loadout stage, where the launch button either starts combat directly or shows how
 * many power cells the launch will use. When a video recording plugin is available, an Android or
 * ReplayKit overlay is attached and also wired to onLaunch. onLaunch refuses to start while any
 * combat mech cannot be selected for combat and otherwise starts combat once. Back returns through
 * PVPBay.Create with the current mech's id.
 */
using UnityEngine;
using System.Collections.Generic;

namespace world.ui.mechbay
{
	public class PVPLoadoutBay : LoadoutBay
	{
		public PVPLoadoutBay(MechBayController controller, bool inventory, settings.ComponentTemplate startingTemplate, bool centerOnRig) : base(controller, ComponentList.Topic.LoadoutPvP, inventory, startingTemplate, centerOnRig)
		{
			m_exiting = false;

			if (Platform.RecordVideoManager.Plugin.isAvailable()) {
				if (Platform.RecordVideoManager.Plugin.shouldLaunchImmediately()) {
					combat.AndroidVideoUI.Create(m_screen, onLaunch);
				}
				else {
					combat.ReplayKitUI.Create(m_screen, onLaunch);
				}
			}

			UI.UIDispatcher.Instance.OnMechPowerCellRechargeComplete += onMechPowerCellRechargeComplete;

			updateLaunchButton();

			// Centering uses the first combat mech, so CombatState.Mechs must be non-empty when
			// centerOnRig is true.
			if (centerOnRig) {
				controller.MechGrid.centerOn(combat.CombatState.Mechs[0], true);
			}

			controller.MechGrid.highlight(-1);
		}

		public override void dispose(Bay bay)
		{
			UI.UIDispatcher.Instance.OnMechPowerCellRechargeComplete -= onMechPowerCellRechargeComplete;

			base.dispose(bay);
		}

		protected override RigSelector createRigSelector(GameObject parent)
		{
			return new PVPRigSelector(parent);
		}
		
		protected override string BackButton
		{
			get
			{
				return "Button BackPVP";
			}
		}

		protected override Bay BackBay()
		{
			return PVPBay.Create(m_mechBay, m_currentMech.Id);
		}

		protected override void centerOn(int index)
		{
			m_mechBay.MechGrid.centerOn(index, true, 1f);
		}

		/// <summary>
		/// The weapon check runs before m_exiting is tested; deploymentPopupPVP is completed only
		/// when rigDeployIntro is already done.
		/// </summary>
		private void onLaunch()
		{
			foreach (Mech mech in combat.CombatState.Mechs) {
				if (!mech.canSelectForCombat()) {
					Engine.PopupLayer popup = new Engine.PopupLayer(Localizer.lookup("notices", "pvploadout_mechsNoWeapon"), Engine.PopupLayer.EType.Ok);
					popup.Header = Localizer.lookup("notices", "pvploadout_mechNoWeaponHeader");
					popup.Icon = "ic_DroneUnit";
					popup.Target = MechBayController.Instance.gameObject;
					popup.AdditionalCameras.AddRange(m_mechBay.additionalCameras());
					popup.AdditionalCameras.Add(utils.NGUIUtils.UiCam);
					Engine.LayerManager.Current.addLayer(popup);
					return;
				}
			}
			
			if (!m_exiting) {
				m_exiting = true;
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);

				if (player.TutorialData.isDone((int)settings.TutorialSequences.ETutorialSequence.rigDeployIntro)) {
					player.TutorialData.complete((int)settings.TutorialSequences.ETutorialSequence.deploymentPopupPVP, false);
				}

				StartCombat.start();
			}
		}

		private void onMechPowerCellRechargeComplete(object data)
		{
			updateLaunchButton();
		}
		
		/// <summary>
		/// Looks for the buttons under "Replay Kit" when that object is active, otherwise on the
		/// screen. With cells needed the power cell button is shown and labelled with the count,
		/// e.g. 2 gives genericAmount with value "2"; with none the plain launch button is shown.
		/// </summary>
		private void updateLaunchButton()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);

			int numPowerCellsNeeded = player.MechData.numGlobalPowerCellsToEnterCombat(combat.CombatState.Mechs);
			
			Transform replay = utils.UnityUtils.getTransform(m_screen, "Replay Kit");
			Transform launchWithPowerCell = null;
			Transform launch;
			
			if (replay.gameObject.activeSelf) {
				launchWithPowerCell = utils.UnityUtils.getTransform(replay.gameObject, "Button Launch Powercell");
				launch = utils.UnityUtils.getTransform(replay.gameObject, "Button Launch");
			}
			else {
				launchWithPowerCell = utils.UnityUtils.getTransform(m_screen, "Button Launch Powercell");
				launch = utils.UnityUtils.getTransform(m_screen, "Button Launch");
			}
			
			if (numPowerCellsNeeded > 0) {
				utils.UnityUtils.setActive(launchWithPowerCell, true);
				utils.UnityUtils.setActive(launch, false);
				utils.NGUIUtils.setClick(launchWithPowerCell.gameObject, onLaunch, true);
				
				utils.UnityUtils.addPowerCellIcon(launchWithPowerCell, "Sprite Icon");
				utils.NGUIUtils.setLabel(launchWithPowerCell.gameObject, "Label PowerCell", Localizer.lookup("ui", "genericAmount", Localizer.sub("value", numPowerCellsNeeded.ToString())));
			}
			else {
				utils.NGUIUtils.setClick(launch.gameObject, onLaunch, true);
				utils.UnityUtils.setActive(launchWithPowerCell, false);
				utils.UnityUtils.setActive(launch, true);
			}
		}

		private bool m_exiting;
	}
}
