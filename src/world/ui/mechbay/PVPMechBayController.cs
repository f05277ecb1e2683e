/*
 * Runs the mech bay for PvP: it supplies a PvP bay and grid, pads the slot count, starts tutorial
 * sequences, and ticks upgrade and research timers every frame. Start builds the order and takes
 * over the back button before the base setup runs. Closing asks for confirmation. On Yes, the
 * saved back handler is restored, and then it either loads the world scene or fades out and hands
 * over to the base close.
 */
using UnityEngine;
using settings;
using utils;




using UnityEngine;
using Object = UnityEngine.Object;
using Engine;

using rendering;


using world;
using world.ui.mechbay;

using combat;

using settings;
using UI;

namespace world.ui.mechbay
{
	public class PVPMechBayController : MechBayController
	{
		private Order m_order;
		private ProcessManager.Callback m_onBackFurther;

		public PVPMechBayController()
		{

		}

		protected override void Start()
		{
			// The order is built before base.Start, so Order is already set when the base setup
			// runs.
			createOrder ();

			// The handler returned by setOnBack is kept so onCloseQuery can put it back when the
			// bay is left.
			m_onBackFurther = (ProcessManager.setOnBack (onBackButton));
			base.Start ();
		}
		
		public override bool closeButtonActive(Player player)
		{
			return player.TutorialData.isDone (14);
		}

		protected override Bay startingBay()
		{
			return PVPBay.Create (this);
		}

		protected override void updateTutorial()
		{
			base.updateTutorial ();
			
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			if (player.TutorialData.hasPending(17))
			{
				Transform chooseATransform = UnityUtils.getTransform (Screen, "CharacterSelect");
				chooseATransform.gameObject.SetActive (false);
				TutorialSequences.SequenceTemplate loadoutSequence = TutorialSequences.getFirstLoadoutSequence ();
				loadoutSequence.execute (17);
			}
			else
			{
				TutorialSequences.SequenceTemplate rigChallengeIntrosequence =TutorialSequences.getRigChallengeIntroSequence(CombatState.MetaSectorId);
				if(rigChallengeIntrosequence != null)
				{
					rigChallengeIntrosequence.execute(-1);
				}
			}
			
		}
		
		public override int totalSlots()
		{
			Player player = Player.getPlayer (UserSerialization.ELocation.Home);
			int total = player.MechData.getMechSlots ();

			// The slot count is padded up: fewer than 3 becomes 3, 3 to 5 becomes 6, and 6 or more
			// is kept, so 4 gives 6 and 7 gives 7.
			if (total < 3)
			{
				total = 3;
			}
			else if(total < 6)
			{
				total = 6;
			}
			return total;
		}

		protected override MechGrid createMechGrid(GameObject parent)
		{
			return new PVPMechGrid(parent);
		}

		void onBackButton(object data)
		{
			// While a tutorial is shown, the default back handling is used instead of the exit
			// query.
			if(NGUIUtils.TUTORIAL_SINGULAR != null)
			{
				ProcessManager.DefaultOnBack(null);
			}
			else
			{
				onClose ();
			}
		}

		protected override void onClose()
		{
			// Unlike the base, closing only opens a confirmation; base.onClose runs later, after
			// the exit fade, in onExitFadeComplete.
			PopupLayer layer = new PopupLayer(Localizer.lookup("notices", "mechbay_exitQuery"), 
				PopupLayer.EType.DestructiveYesNo, 
				onCloseQuery);

			layer.Header = Localizer.lookup("notices", "combat_exitQueryHeader");
			layer.Icon = "ic_Alert";
			
			// Cameras.
			layer.AdditionalCameras = additionalCameras();
			layer.AdditionalCameras.Add(NGUIUtils.UiCam);
			
			LayerManager.Current.addLayer (layer);
		}

		public override string LocalScreen
		{
			get { return WideScreen ? "PVP" : "Nav Bar"; }
		}
				
		public override Order Order
		{
			get {	return m_order;	}
		}

		public override void createOrder ()
		{
			m_order = initOrder ();
		}
		
		public virtual Order initOrder ()				
		{
			return new Order ();		
		}

		protected override void Update()
		{
			base.Update();

			Player player = Player.getPlayer(UserSerialization.ELocation.Home);

			player.MechData.updateUpgradeTimers();
			player.Research.updateTimers();
			
			
		}

		void onCloseQuery(PopupLayer.EResult result, object data)
		{
			if(result == PopupLayer.EResult.Yes)
			{
				ProcessManager.setOnBack(m_onBackFurther);
				m_onBackFurther = null;

				if (CombatState.Source == CombatState.ESource.Sector && CombatState.isTestingDefences())
				{
					LoadSceneInstance.LoadScene(LoadSceneInstance.ESceneType.World);
				}
				else
				{
					FullScreenFade.FadeOut(onExitFadeComplete, 0.4f, true);
				}
			}			
		}
		
		void onExitFadeComplete()
		{
			base.onClose();
			FullScreenFade.FadeOut("MetaScene2", 0.001f, false);	
		}
	}
}
