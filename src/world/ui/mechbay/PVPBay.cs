/*
 * Runs the PvP mech bay screen, where the player fills combat slots with rigs before going on to
 * the loadout bay or launching straight into combat. The constructor hides the general bay panel,
 * hooks UIDispatcher events, builds the slot group, applies tutorial-driven forced orders and then
 * fills the slots from the bay's order; dispose removes the same hooks. Clicking a slot opens a
 * rig picker over a blurred background, and picking or clearing a rig updates the grid and slot
 * group and re-evaluates the launch button. onLoadout checks the selection, raises power-cell or
 * repair popups when needed, and otherwise saves the order and moves on.
 */
using UnityEngine;
using UI;
using System.Collections.Generic;

namespace world.ui.mechbay
{
	public class PVPBay : Bay
	{
		/// <summary>
		/// Steps run in dependency order: m_selectedMechs and m_twoRigTutorialOverride must be set
		/// before willDoSecondMechTutorial reads them, and forceOrder must rebuild the bay order
		/// before populateSlots reads m_mechBay.Order.
		/// </summary>
		public PVPBay(MechBayController controller, string startingMechId) : base(controller)
		{
			// Set only in the second-mech tutorial branch; it keeps the rigUpgradeIntro block at
			// the end from running in the same construction.
			bool tutorialOverride = false;

			utils.UnityUtils.GameLightsEnabled(false);
			utils.UnityUtils.StoreLightsEnabled(true);

			GameObject mainPanel = utils.UnityUtils.getTransform(controller.Screen, "Main").gameObject;
			mainPanel.SetActive(false);

			Transform dragScollViewCollider = utils.UnityUtils.getTransform(controller.Screen, "Drag Scoll View Collider");
			dragScollViewCollider.gameObject.SetActive(false);

			// The same collider later becomes the parent of the blurred background in
			// activateRigSelection, so clicks outside the picker land here.
			utils.NGUIUtils.setClick(controller.Screen, "Deploy Ship Collider", onCloseRigSelectorClicked);

			Transform mechCamXform = utils.UnityUtils.getTransform(controller.Screen, "MechCamera");
			Vector3 mechCamPos = mechCamXform.localPosition;
			// Only the z of the camera's local position changes; x and y keep their current
			// values.
			mechCamPos.z = -1600f;
			mechCamXform.localPosition = mechCamPos;

			// Each handler added here is removed in dispose; one left attached would keep this bay
			// reachable through UIDispatcher.Instance after it is replaced.
			UI.UIDispatcher.Instance.OnWidescreenStartMechBribe += onWidescreenStartMechBribe;
			UI.UIDispatcher.Instance.OnMechSlotClicked += onMechSlotClicked;
			UI.UIDispatcher.Instance.OnMechGroupClicked += onMechGroupClicked;
			UI.UIDispatcher.Instance.OnAvailableMechClicked += onAvailableMechClicked;
			UI.UIDispatcher.Instance.OnMechRepairComplete += onMechRepairComplete;
			UI.UIDispatcher.Instance.OnMechPowerCellRechargeComplete += onMechPowerCellRechargeComplete;

			// createSlotGroup is virtual and called from this constructor, so an override runs
			// before the overriding class's own constructor body has executed.
			m_selectedMechs = createSlotGroup(m_screen, this, "CharacterSelect");

			// The trailing true registers the click; dispose passes false with the same callback
			// to remove it.
			utils.NGUIUtils.setClick(m_screen, "Button Loadout", new EventDelegate.Callback(onLoadout), true);

			Player player = Player.getPlayer(UserSerialization.ELocation.Home);

			GameObject loadoutButtonGO = utils.UnityUtils.getTransform(m_screen, "Button Loadout").gameObject;
			m_continueButton = loadoutButtonGO.GetComponent<UIButton>();
			m_exiting = false;

			m_twoRigTutorialOverride = false;

			// When true the button reads "Launch" and starts combat directly, and its tweens start
			// disabled; when false it leads to PVPLoadoutBay.
			m_continueToCombat = continueToCombat();

			if (m_continueToCombat) {
				utils.NGUIUtils.setLabel(m_screen, "Button Loadout", Localizer.lookup("ui", "Launch", null));
				enableContinueButton(false);

			} else {
				utils.NGUIUtils.setLabel(m_screen, "Button Loadout", Localizer.lookup("ui", "pvploadout_continue"));
			}

			// Tutorial branches rewrite the stored order before the slots are filled, so a forced
			// order such as the single id "1" is exactly what populateSlots places.
			if (!player.TutorialData.isDone((int)settings.TutorialSequences.ETutorialSequence.mechProgressionIntro)) {

				List<object> order = new List<object>();
				order.Add("1");
				forceOrder(order);
			}
			else if (!player.TutorialData.isDone((int)settings.TutorialSequences.ETutorialSequence.loadoutIntro)) {

				// With two or more rigs the loadout intro is marked complete without running it;
				// with fewer, one slot is forced and the loadoutIntro sequence runs.
				if (player.MechData.totalMechs() >= 2) {	// already have multiple rigs
					player.TutorialData.complete((int)settings.TutorialSequences.ETutorialSequence.loadoutIntro, false);
				}
				else {
					List<object> order = new List<object>();
					order.Add("1");
					forceOrder(order);

					settings.TutorialSequences.SequenceTemplate t = settings.TutorialSequences.getSequence("loadoutIntro");
					t.execute();
				}
			}
			else if (willDoSecondMechTutorial()) {

				// Only the first stored id is kept (or "1" when nothing is stored), so one slot is
				// filled and the player has to add the second rig; for example a stored order of
				// "7","3" becomes just "7".
				List<object> order = player.MechData.getOrder(false);

				if (order.Count == 0) {
					List<object> recordedOrder = new List<object>();
					recordedOrder.Add("1");
					forceOrder(recordedOrder);
				}
				else {
					List<object> recordedOrder = new List<object>();
					recordedOrder.Add(order[0]);
					forceOrder(recordedOrder);
				}

				tutorialOverride = true;

				settings.TutorialSequences.SequenceTemplate template = settings.TutorialSequences.getSequence("secondMechIntro");
				template.execute((int)settings.TutorialSequences.ETutorialSequence.deploymentPopupPVP);
			}

			Transform buttonSelectXform = utils.UnityUtils.getTransform(m_screen, "Button Select");
			Transform buttonRemoveXform = utils.UnityUtils.getTransform(m_screen, "Button Remove");
			buttonSelectXform.gameObject.SetActive(false);
			buttonRemoveXform.gameObject.SetActive(false);

			Transform labelSlots = utils.UnityUtils.getTransform(m_screen, "Label Slots");
			if (labelSlots != null) {
				labelSlots.gameObject.SetActive(false);
			}

			populateSlots();

			// populateSlots moves through the slots with setTo, so the first slot is made current
			// again afterwards.
			m_selectedMechs.setCurrentTo(0);

			Transform supportSlots = utils.UnityUtils.getTransform(m_screen, "SupportPowers");
			supportSlots.gameObject.AddComponent<PVPSupportSlots>();

			updateSelectedButton();
			updateLaunchButton();

			// The fourth child under CharacterSelect/Grid is renamed whatever the slot count, but
			// the reinforcement sequence only starts when the player has more than three mech
			// slots; GetChild(3) needs at least four children.
			if (!tutorialOverride && !player.TutorialData.isDone((int)settings.TutorialSequences.ETutorialSequence.rigUpgradeIntro)) {

				Transform mechSlot = utils.UnityUtils.getTransform(m_screen, "CharacterSelect");
				mechSlot = utils.UnityUtils.getTransform(mechSlot.gameObject, "Grid");
				mechSlot = mechSlot.GetChild(3);
				mechSlot.name = "RigReinforceFTUE";

				if (player.MechData.getMechSlots() > 3) {
					settings.TutorialSequences.SequenceTemplate t = settings.TutorialSequences.getSequence("reinforcementIntro");
					t.execute((int)settings.TutorialSequences.ETutorialSequence.rigUpgradeIntro);
				}
			}
		}

		/// <summary>
		/// PVPLoadoutBay.BackBay also goes through here, so returning to this screen again picks
		/// ChallengePVPBay in mech-challenge sectors.
		/// </summary>
		public static PVPBay Create(MechBayController controller, string startingMechId = null)
		{
			if (settings.MetaMap.isMechChallenge(combat.CombatState.MetaSectorId)) {
				return new ChallengePVPBay(controller, startingMechId);
			}
			return new PVPBay(controller, startingMechId);
		}

		/// <summary>
		/// Returns true only while rigDeployIntro is pending and either mechProgressionIntro is
		/// pending or loadoutIntro is done. Example: rigDeployIntro pending, mechProgressionIntro
		/// done, loadoutIntro pending gives false, so the button leads to the loadout bay; once
		/// rigDeployIntro is done the result is false.
		/// </summary>
		protected virtual bool continueToCombat()
		{
			bool continueToCombat = false;

			Player player = Player.getPlayer(UserSerialization.ELocation.Home);

			if (!player.TutorialData.isDone((int)settings.TutorialSequences.ETutorialSequence.rigDeployIntro)) {

				continueToCombat = !player.TutorialData.isDone((int)settings.TutorialSequences.ETutorialSequence.mechProgressionIntro);

				if (!continueToCombat && player.TutorialData.isDone((int)settings.TutorialSequences.ETutorialSequence.loadoutIntro)) {
					continueToCombat = true;
				}
			}

			return continueToCombat;
		}

		protected virtual PVPSlotGroup createSlotGroup(GameObject screen, PVPBay bay, string group)
		{
			return new PVPSlotGroup(screen, bay, group);
		}

		/// <summary>
		/// Mirrors the constructor's registrations, then nulls the slot group; update must not be
		/// called after this because it dereferences m_selectedMechs.
		/// </summary>
		public override void dispose(Bay bay)
		{
			utils.NGUIUtils.setClick(m_screen, "Button Loadout", new EventDelegate.Callback(onLoadout), false);
			UI.UIDispatcher.Instance.OnWidescreenStartMechBribe -= onWidescreenStartMechBribe;
			UI.UIDispatcher.Instance.OnMechSlotClicked -= onMechSlotClicked;
			UI.UIDispatcher.Instance.OnMechGroupClicked -= onMechGroupClicked;
			UI.UIDispatcher.Instance.OnAvailableMechClicked -= onAvailableMechClicked;
			UI.UIDispatcher.Instance.OnMechRepairComplete -= onMechRepairComplete;
			UI.UIDispatcher.Instance.OnMechPowerCellRechargeComplete -= onMechPowerCellRechargeComplete;

			m_selectedMechs.dispose();

			m_continueButton = null;
			m_selectedMechs = null;
			base.dispose(bay);
		}

		public override void update(float time)
		{
			base.update(time);
			m_selectedMechs.update(time);
		}

		protected override string ScreenName
		{
			get
			{
				return "PVP";
			}
		}

		public override void slotUpdated()
		{
			base.slotUpdated();
			updateSelectedButton();
		}

		/// <summary>
		/// Clears the Chosen and Selected animation modes on the display object with this instance
		/// id and turns off idle randomisation globally; nothing happens when no OnSetAnimation
		/// handler is attached.
		/// </summary>
		private void deselect(int id)
		{
			if (units.states.StateDispatcher.instance.OnSetAnimation != null) {
				units.MechAnimController.RANDOMISE_IDLE = false;
				units.states.StateDispatcher.instance.OnSetAnimation(id, units.MechAnimController.EMode.Chosen, false, false);
				units.states.StateDispatcher.instance.OnSetAnimation(id, units.MechAnimController.EMode.Selected, false, false);
			}
		}

		/// <summary>
		/// The previous current mech is deselected only when it differs from the new one; its grid
		/// slot must be a MechGridSlot. The new mech is then added to the current slot,
		/// RepairComplete and Chosen play when playChosen is set, and Selected plays now or after
		/// delay seconds.
		/// </summary>
		protected void selectMech(Mech mech, GameObject mechObj, bool playChosen, float delay)
		{
			Mech currentMech = m_selectedMechs.getCurrent();

			if (currentMech != null) {

				if (currentMech.Id != mech.Id) {		// effectively an endless loop if the same..

					GridSlot slot = m_mechBay.MechGrid.getSlot(currentMech);
					deselect(((slot as MechGridSlot).DisplayObject).GetInstanceID());
				}
			}

			m_selectedMechs.addToCurrent(this, mech);

			int displayObjInstanceID = mechObj.GetInstanceID();

			if (units.states.StateDispatcher.instance.OnSetAnimation != null && playChosen) {
				units.states.StateDispatcher.instance.OnSetAnimation(displayObjInstanceID, units.MechAnimController.EMode.RepairComplete, false, false);
				units.states.StateDispatcher.instance.OnSetAnimation(displayObjInstanceID, units.MechAnimController.EMode.Chosen, true, true);
			}

			// The deferred call passes the instance id as callback data; playSelectedAnim drops it
			// if m_exiting turned true during the wait.
			if (delay != 0f) {
				Engine.ProcessManager.instance.addCallback(delay, new Engine.ProcessManager.Callback(playSelectedAnim), displayObjInstanceID);
			}
			else {
				playSelectedAnim(displayObjInstanceID);
			}
		}

		private void playSelectedAnim(object data)
		{
			if (!m_exiting) {
				if (units.states.StateDispatcher.instance.OnSetAnimation != null) {
					units.states.StateDispatcher.instance.OnSetAnimation((int)data, units.MechAnimController.EMode.Selected, true, false);
				}
			}
		}

		/// <summary>
		/// Same test as willDoSecondMechTutorial, but when it fires it sets
		/// m_twoRigTutorialOverride, after which willDoSecondMechTutorial returns false and
		/// updateLaunchButton no longer holds the button's tweens off.
		/// </summary>
		private bool secondMechIntro()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			if (!player.TutorialData.isDone((int)settings.TutorialSequences.ETutorialSequence.deploymentPopupPVP)) {

				int totalMechs = player.MechData.totalMechs();

				if (totalMechs == 2 && m_selectedMechs.numSelected() < 2) {
					m_twoRigTutorialOverride = true;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// True when id matches any mech currently in CombatState.Mechs.
		/// </summary>
		private bool selected(string id)
		{
			foreach (Mech mech in combat.CombatState.Mechs) {
				if (mech.Id == id) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Ignored once m_exiting is set. addToCombat runs first so every following check sees the
		/// combat selection; the branches are tried in order and only the last one saves and leaves
		/// the screen.
		/// </summary>
		private void onLoadout()
		{
			if(!m_exiting) {

				m_selectedMechs.addToCombat();


				if (secondMechIntro()) {
				}
				else if (!m_selectedMechs.anySelectedForCombat()) {
					Engine.LayerManager.Current.addLayer(new Engine.PopupLayer(Localizer.lookup("notices", "pvploadout_noneSelected"), Engine.PopupLayer.EType.Ok));
				}
				else if (settings.ClientSettings.POWER_CELLS && m_selectedMechs.haveRigsWithoutPowerCells()) {

					string header;

					// The plural key's presence selects singular or plural headers; for example 3
					// cells needed gives the plural header with value "3". Without that key one
					// generic header is used.
					if (Localizer.exists("notices", "pvploadout_rigsJITPowerCellQueryHeaderPlural")) {
						int numPowerCellsNeeded = m_selectedMechs.numPowerCellsNeededForCombat();

						if (numPowerCellsNeeded == 1) {
							header = Localizer.lookup("notices", "pvploadout_rigsJITPowerCellQueryHeaderSingular");
						}
						else {
							header = Localizer.lookup("notices", "pvploadout_rigsJITPowerCellQueryHeaderPlural", Localizer.sub("value", numPowerCellsNeeded.ToString()));
						}
					}
					else {
						header = Localizer.lookup("notices", "pvploadout_rigsJITPowerCellQueryHeader");
					}

					// Answering Yes only opens the power cell store; the player has to press the
					// button again to continue.
					Engine.PopupLayer qp = new Engine.PopupLayer(Localizer.lookup("notices", "pvploadout_rigsJITPowerCellQuery"), Engine.PopupLayer.EType.YesNo, onBuyPowerCellsQueryResult, null);
					qp.Target = MechBayController.Instance.gameObject;
					qp.Model = "Resources/Prefabs/UIPowerCell_Empty";
					qp.FlipDisplayObject = true;
					qp.Header = header;
					qp.AdditionalCameras = MechBayController.Instance.additionalCameras();
					qp.AdditionalCameras.Add(utils.NGUIUtils.UiCam);
					Engine.LayerManager.Current.addLayer(qp);

				}
				else if (!settings.ClientSettings.POWER_CELLS && m_selectedMechs.haveDeadOrRepairingRigs()) {

					// onGetRepairCost is handed to the popup as a delegate, so the shown cost is
					// computed from the current selection.
					Engine.PopupLayer qp = new UI.SpendInfluenceQueryPopupLayer("notices:pvploadout_rigsRepairQuery", Engine.PopupLayer.EType.YesNo, onRepairQueryResult, null, onGetRepairCost);
					qp.Target = MechBayController.Instance.gameObject;
					qp.Template = "inf01";
					qp.Header = Localizer.lookup("notices", "pvploadout_rigsRepairQueryHeader");
					qp.AdditionalCameras = MechBayController.Instance.additionalCameras();
					qp.AdditionalCameras.Add(utils.NGUIUtils.UiCam);
					Engine.LayerManager.Current.addLayer(qp);

				}
				else {

					// Both the slot group's client order and the server/player order are saved
					// before either exit path.
					m_selectedMechs.saveClientOrder();
					saveOrder();

					// m_exiting is set before starting combat so further presses and pending
					// Selected animations are ignored.
					if (m_continueToCombat) {
						m_exiting = true;
						StartCombat.start();
					}
					else {
						setCurrentBay(new PVPLoadoutBay(m_mechBay, true, null, true));
					}
				}
			}
		}

		private void updateMechs(List<string> ids)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);

			foreach (string id in ids) {
				m_mechBay.MechGrid.updateSlot(player.MechData.getMech(id));
			}
		}

		private void onBuyPowerCellsQueryResult(Engine.PopupLayer.EResult result, object data)
		{
			if (result == Engine.PopupLayer.EResult.Yes) {
				PowerCellStoreController.Create();
			}
		}

		/// <summary>
		/// Costs are recomputed at answer time and nothing happens unless the third cost entry is
		/// positive. If the whole amount is affordable, repairing rigs are paid first and their
		/// bribe cost is subtracted, leaving the rest for dead rigs: a total of 50 with 20 for
		/// repairing rigs spends 20 then 30. Otherwise a purchase dialog opens and
		/// onInfluencePurchased reruns this with Yes.
		/// </summary>
		private void onRepairQueryResult(Engine.PopupLayer.EResult result, object data)
		{
			if (result == Engine.PopupLayer.EResult.Yes) {

				int[] costs = onGetRepairCost();

				if (costs[2] > 0) {

					Player player = Player.getPlayer(UserSerialization.ELocation.Home);

					if (player.canBuy(costs) == Player.EBuyResult.Success) {

						List<string> repairingRigs = m_selectedMechs.getRepairingRigs();
						List<string> deadRigs = m_selectedMechs.getDeadRigs();

						if (repairingRigs.Count > 0) {
							int bribeCost = m_selectedMechs.getCostForRepairing();
							costs[2] -= bribeCost;

							if (player.spend(utils.CostUtils.createCosts(bribeCost), Player.EUpdateResourcesContext.MechRepairBribe, repairingRigs.Count.ToString()) == Player.EBuyResult.Success) {
								RepairUtils.startBribe(repairingRigs, true, m_mechBay.Location);

								updateMechs(repairingRigs);
							}
						}

						if (deadRigs.Count > 0) {
							if (player.spend(costs, Player.EUpdateResourcesContext.MechRepairBribe, deadRigs.Count.ToString()) == Player.EBuyResult.Success) {
								RepairUtils.startBribe(deadRigs, false, m_mechBay.Location);

								updateMechs(deadRigs);
							}
						}

						Engine.audio.AudioManager.Instance.queue("hangarSkipRepair", 0);
					}
					else {
						PurchaseResourcesController.Create(costs, Localizer.lookup("notices", "pvploadout_rigsRepairNoCash"), onInfluencePurchased, null);
					}
				}
			}
		}

		/// <summary>
		/// Shared by the repair popup, for display, and by onRepairQueryResult, for charging.
		/// </summary>
		private int[] onGetRepairCost()
		{
			return m_selectedMechs.getRepairCost();
		}

		private void onInfluencePurchased(PurchaseResourcesController.EResult result, object data)
		{
			if (result == PurchaseResourcesController.EResult.Success) {
				onRepairQueryResult(Engine.PopupLayer.EResult.Yes, data);
			}
		}

		/// <summary>
		/// The widescreen path passes a Mech and its grid slot is looked up.
		/// </summary>
		private void onWidescreenStartMechBribe(object data)
		{
			GridSlot slot = m_mechBay.MechGrid.getSlot(data as Mech);
			startBribeRepairs(slot);
		}
		
		/// <summary>
		/// Registered as RepairUtils.RetryCallback; it retries using whichever grid slot is current
		/// at that moment.
		/// </summary>
		private void startRepair()
		{
			startBribeRepairs(m_mechBay.MechGrid.currentSlot());
		}

		/// <summary>
		/// gridSlot must be a MechGridSlot. It is kept in m_bribeSlot so onGetBribeCost can price
		/// it later; its slot type picks the body text, and slot types other than the four listed
		/// start no bribe flow.
		/// </summary>
		private void startBribeRepairs(GridSlot gridSlot)
		{
			m_bribeSlot = gridSlot;
			Mech mech = (m_bribeSlot as MechGridSlot).Mech;

			string bodyKey = null;
			string headerKey = "notices:pvploadout_bribeRepairsHeader";

			if (m_bribeSlot is InactiveSlot || m_bribeSlot is WidescreenInactiveSlot) {
				bodyKey = "notices:pvploadout_mechDead";
			}
			else if (m_bribeSlot is RepairingSlot) {
				bodyKey = "notices:pvploadout_mechRepairing";
			}
			else if (m_bribeSlot is DamagedSlot) {
				bodyKey = "notices:pvploadout_mechDamaged";
			}

			if (bodyKey != null) {
				RepairUtils.RetryCallback = startRepair;
				RepairUtils.MechBayController = m_mechBay;

				List<Mech> mechs = new List<Mech>();
				mechs.Add(mech);
				RepairUtils.bribeRepairs(mechs, headerKey, bodyKey, onGetBribeCost, onBribeComplete);
			}
		}

		/// <summary>
		/// Dead and damaged slots use the Shown and Full group bits, repairing slots use Partial,
		/// any other slot type uses no bits; the result is priced for the slot's mech and wrapped
		/// as a cost array.
		/// </summary>
		private int[] onGetBribeCost()
		{
			int eGroup = 0;

			if (m_bribeSlot is InactiveSlot || m_bribeSlot is WidescreenInactiveSlot) {
				eGroup = utils.Bits.createBits((int)settings.ApplicationSettings.EBribeGroupMemberships.Shown, (int)settings.ApplicationSettings.EBribeGroupMemberships.Full);
			}
			else if (m_bribeSlot is RepairingSlot) {
				eGroup = utils.Bits.createBits((int)settings.ApplicationSettings.EBribeGroupMemberships.Partial);
			}
			else if (m_bribeSlot is DamagedSlot) {
				eGroup = utils.Bits.createBits((int)settings.ApplicationSettings.EBribeGroupMemberships.Shown, (int)settings.ApplicationSettings.EBribeGroupMemberships.Full);
			}

			Mech mech = (m_bribeSlot as MechGridSlot).Mech;
			int cost = utils.CostUtils.getRepairCost(mech, eGroup);
			
			return utils.CostUtils.createCosts(cost);
		}

		/// <summary>
		/// Forces a slot group update with two seconds of time and clears m_bribeSlot whether or
		/// not the bribe succeeded.
		/// </summary>
		private void onBribeComplete(bool success)
		{
			m_selectedMechs.update(2f);
			m_bribeSlot = null;
		}

		private void onFadeToCombatComplete()
		{
			m_mechBay.close();
			utils.NGUIUtils.TUTORIAL_SINGULAR = null;
			combat.CombatDispatcher.instance.OnStart();
		}

		/// <summary>
		/// Scans from the slot after the current one and wraps, ending on the current slot itself:
		/// with 4 slots and current index 2 it checks 3, 0, 1, then 2. Returns null when every slot
		/// is selected or the grid is empty.
		/// </summary>
		public Mech getNextUnchosenMech()
		{
			int first = m_mechBay.MechGrid.currentSlotIndex();
			int toFind = m_mechBay.MechGrid.numSlots();
			int index = first;
			
			for (int i = 0; i < toFind; ++i) {
				++index;
				index %= toFind;
				
				Mech mech = m_mechBay.MechGrid.getAt(index);
				
				if (!m_selectedMechs.isSelected(mech)) {
					return mech;
				}
			}

			return null;
		}

		private void updateSelectedButton()
		{
		}
		
		/// <summary>
		/// True while deploymentPopupPVP is pending, exactly two rigs are owned, fewer than two are
		/// selected, and secondMechIntro has not yet set the override.
		/// </summary>
		private bool willDoSecondMechTutorial()
		{
			if (!m_twoRigTutorialOverride) {
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);

				if (!player.TutorialData.isDone((int)settings.TutorialSequences.ETutorialSequence.deploymentPopupPVP)) {
					int totalMechs = player.MechData.totalMechs();
					
					if (totalMechs == 2 && m_selectedMechs.numSelected() < 2) {
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// The first branches only switch the button's tweens; the tutorial case returns before
		/// isEnabled is touched, and in every other case isEnabled ends equal to
		/// anySelectedForCombat. In launch mode no branch here turns the tweens on.
		/// </summary>
		private void updateLaunchButton()
		{
			if (willDoSecondMechTutorial()) {
				enableContinueButton(false);
				return;
			}
			else if (settings.ClientSettings.POWER_CELLS && m_selectedMechs.haveRigsWithoutPowerCells()) {
				enableContinueButton(false);
			}
			else if (!settings.ClientSettings.POWER_CELLS && m_selectedMechs.haveDeadOrRepairingRigs()) {
				enableContinueButton(false);
			}
			else if (!m_continueToCombat) {
				enableContinueButton(true);
			}

			bool canContinue = m_selectedMechs.anySelectedForCombat();

			// Hack to fix button disabled issue
		    m_continueButton.isEnabled = !canContinue;
            m_continueButton.isEnabled = canContinue;
		}

		/// <summary>
		/// Reads up to six order entries; a null entry leaves that slot empty. Each found mech is
		/// placed into slot i without the Chosen animation and with Selected delayed by 0.1
		/// seconds, and must already have a grid slot.
		/// </summary>
		protected virtual void populateSlots()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
		
			for (int i = 0; i < 6; ++i) {
				string mechId = m_mechBay.Order.getAt(i);
			
				if (mechId != null) {
					Mech mech = getMech(player, mechId);
					GridSlot slot = m_mechBay.MechGrid.getSlot(mech);

					m_selectedMechs.setTo(i);
					selectMech(mech, (slot as MechGridSlot).DisplayObject, false, 0.1f);
				}
			}
		}

		protected virtual Mech getMech(Player player, string mechId)
		{
			return player.MechData.getMech(mechId);
		}

		/// <summary>
		/// Splits CombatState.Mechs into main and reinforcement id lists, each without duplicates
		/// and in combat-state order, sends both to the server, stores them on the player
		/// (reinforcements with the true flag), then refreshes the bay's Order from the slot group.
		/// </summary>
		protected virtual void saveOrder()
		{
			List<object> ids = new List<object>();
			List<object> reinforcement = new List<object>();

			foreach (Mech mech in combat.CombatState.Mechs) {
				if (m_selectedMechs.isReinforcement(mech.Id)) {
					if (!reinforcement.Contains(mech.Id)) {
						reinforcement.Add(mech.Id);
					}
				}
				else if (!ids.Contains(mech.Id)) {
					ids.Add(mech.Id);
				}
			}

			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			rpc.Mechs.setOrder(ids, reinforcement);
			player.MechData.setOrder(ids);
			player.MechData.setOrder(reinforcement, true);

			MechBayController.Instance.Order.update(m_selectedMechs);
		}

		/// <summary>
		/// Only toggles the UIPlayTween components on the button; the button's isEnabled is left
		/// unchanged.
		/// </summary>
		private void enableContinueButton(bool enable)
		{
			Transform loadoutBut = utils.UnityUtils.getTransform(m_screen, "Button Loadout");

			UIPlayTween[] comps = loadoutBut.GetComponents<UIPlayTween>();

			foreach (UIPlayTween comp in comps) {
				comp.enabled = enable;
			}
		}

		/// <summary>
		/// data is the slot index; the slot becomes current, the matching grid entry is highlighted
		/// and the rig picker opens.
		/// </summary>
		protected virtual void onMechSlotClicked(object data)
		{
			int index = (int)data;

			m_selectedMechs.setCurrentTo(index);
			m_mechBay.MechGrid.highlight(index);
			activateRigSelection(true);
		}
		
		/// <summary>
		/// Makes the slot current but clears the grid highlight and does not open the picker.
		/// </summary>
		private void onMechGroupClicked(object data)
		{
			int index = (int)data;

			m_selectedMechs.setCurrentTo(index);
			m_mechBay.MechGrid.highlight(-1);
		}

		/// <summary>
		/// Any existing blur is disposed first, so opening or closing never stacks backgrounds.
		/// Opening builds the picker over "Thumbnail", blurs everything except its scroll view, and
		/// disables the active "Card" objects under the first scene object named "Grid"; closing
		/// hides the picker and clears the highlight.
		/// </summary>
		private void activateRigSelection(bool active)
		{
			disposeBackground();

			Transform sel = utils.UnityUtils.getTransform(m_screen, "Thumbnail");

			if (active) {
				new PVPAvailableRigs(sel, m_selectedMechs);
				sel.gameObject.SetActive(true);

				TweenPosition tween = sel.GetComponentInChildren<TweenPosition>();
				tween.PlayForward();

				Transform transform = utils.UnityUtils.getTransform(m_screen, "Deploy Ship Collider");

				m_blurredBackground = BlurredBackBufferDeferred.Create(null);
				BlurredBackBufferDeferred blurred = m_blurredBackground.GetComponent<BlurredBackBufferDeferred>();
				blurred.Parent = transform;
				blurred.AddCamera(m_mechBay.additionalCameras());
				blurred.AddCamera(utils.NGUIUtils.UiCam);

				blurred.ExcludeFromBlur(utils.UnityUtils.getTransform(sel.gameObject, "Scroll View").gameObject);

				m_blurredBackground.transform.position = Vector3.zero;
				m_blurredBackground.transform.localPosition = new Vector3(0f, 0f, -20f);

				GameObject grid = GameObject.Find("Grid");

				if (grid != null) {
					List<Transform> find = new List<Transform>();
					utils.UnityUtils.getTransforms(grid, "Card", find);

					foreach (Transform t in find) {
						if (t.gameObject.activeInHierarchy) {
							blurred.AddToDisabledList(t.gameObject);
						}
					}
				}

				// The previous back handler is kept and restored on close, so the back action
				// closes the picker first and then does what it did before.
				m_onBackFurther = Engine.ProcessManager.setOnBack(onActiveRigsBack);
			}
			else {
				m_mechBay.MechGrid.highlight(-1);
				sel.gameObject.SetActive(false);
				Engine.ProcessManager.setOnBack(m_onBackFurther);
				m_onBackFurther = null;
			}
		}
		
		private void onActiveRigsBack(object data)
		{
			activateRigSelection(false);
		}

		private void onCloseRigSelectorClicked()
		{
			m_mechBay.MechGrid.highlight(-1);
			Engine.audio.AudioManager.Instance.queue("hangarCloseComponentPopup", 0);
			// The collider takes clicks while the selector is closed too; only an open one is closed,
			// so the saved back handler is restored once.
			if (m_blurredBackground != null) {
				activateRigSelection(false);
			}
		}

		/// <summary>
		/// A null data clears the current slot from both the grid and the slot group; otherwise the
		/// chosen mech replaces the current one at that index. The picker then closes and the
		/// launch button is re-evaluated.
		/// </summary>
		private void onAvailableMechClicked(object data)
		{
			int index = m_selectedMechs.getCurrentIndex();

			if (data == null) {
				Mech mech = m_selectedMechs.getCurrent();
				m_mechBay.MechGrid.remove(index);
				m_selectedMechs.remove(this, mech.Id);

				Engine.audio.AudioManager.Instance.queue("hangarDeselectForCombat", 0);
			}
			else {
				m_mechBay.MechGrid.replace(index, data as Mech, m_selectedMechs.getCurrent());
				m_selectedMechs.addToCurrent(this, data as Mech);

				Engine.audio.AudioManager.Instance.queue("hangarSelectForCombat", 0);
			}

			disposeBackground();
			activateRigSelection(false);
			updateLaunchButton();
		}

		private void onMechPowerCellRechargeComplete(object data)
		{
			updateLaunchButton();
		}
		
		private void onMechRepairComplete(object data, MechData.ECompleteType repairType)
		{
			updateLaunchButton();
		}

		public override void setCurrent()
		{
			base.setCurrent();
			updateMechVisiblity();
		}

		/// <summary>
		/// The grid is told which rig ids are selected so their visibility can be updated.
		/// </summary>
		private void updateMechVisiblity()
		{
			List<string> ids = m_selectedMechs.getSelectedRigs();
			m_mechBay.MechGrid.updateMechVisiblity(ids);
		}

		private void disposeBackground()
		{
			if (m_blurredBackground != null) {
				BlurredBackBufferDeferred.Dispose(m_blurredBackground);
				m_blurredBackground = null;
            }
		}
		
		/// <summary>
		/// Writes the order to the player model and rebuilds m_mechBay's order from it, so later
		/// reads of m_mechBay.Order see the forced list.
		/// </summary>
		private void forceOrder(List<object> order)
		{
			Player dataModel = Player.getPlayer(UserSerialization.ELocation.Home);

			dataModel.MechData.setOrder(order);

			m_mechBay.createOrder();
		}

		private UIButton m_continueButton;
		protected PVPSlotGroup m_selectedMechs;
		/// <summary>
		/// Set by startBribeRepairs, read by onGetBribeCost, cleared by onBribeComplete.
		/// </summary>
		private GridSlot m_bribeSlot;
		/// <summary>
		/// Non-null while the rig picker's blurred background exists; onCloseRigSelectorClicked
		/// uses this to tell if the picker is open.
		/// </summary>
		private GameObject m_blurredBackground;
		private bool m_exiting;
		private bool m_continueToCombat;
		private bool m_twoRigTutorialOverride;
	}
}
