/*
 * Shows a challenge popup for an enemy rig. Create builds the popup from its prefab and stores the
 * challenge, sector and enemy ids; Awake puts a blurred backbuffer behind it. Start fills the
 * texts, builds a display mech with createRig and hooks the back key. If the player's command rank
 * is high enough, Continue plays a mech animation and then starts the attack through
 * MetaMapDispatcher after a delay; otherwise Continue is hidden and a locked notice shows the
 * required rank. Closing destroys the popup, and OnDestroy releases the blur, clears
 * TUTORIAL_SINGULAR and restores the saved back handler.
 */
using System;
using UnityEngine;

namespace world.ui
{
	public class RigChallengeController : MonoBehaviour
	{
		private settings.MetaMap.Challenge m_challenge;
		private GameObject m_blurredBackbuffer;
		private settings.MechTemplate m_mechTemplate;
		private int m_enemyId;
		private int m_sectorId;
		private int m_mechId;
		private bool m_playSelected;
		Engine.ProcessManager.Callback m_onBackFurther;

		/// <summary>
		/// Unity runs Awake inside AddComponent on an active object, so these fields are not yet
		/// set in Awake. They are only read from Start onward, which Unity calls later.
		/// </summary>
		public static void Create(settings.MetaMap.Challenge challenge, int sectorId, int enemyId)
		{
			GameObject recyclingPopup = utils.NGUIUtils.Create("UI/Game/RigChallengePopup", 1);
			RigChallengeController controller = recyclingPopup.AddComponent<RigChallengeController>();
			controller.m_challenge      = challenge;
			controller.m_sectorId       = sectorId;
			controller.m_enemyId        = enemyId;
		}

		void Awake()
		{
			m_blurredBackbuffer = UI.BlurredBackBufferDeferred.Create(MetaMapManager.NavigationRoot, new Camera[] { utils.NGUIUtils.UiCam });

			m_blurredBackbuffer.transform.localPosition = new Vector3(m_blurredBackbuffer.transform.localPosition.x, m_blurredBackbuffer.transform.localPosition.y, -600);

			// The popup itself is excluded so it stays sharp, and the main camera is added
			// alongside the UI camera passed at creation.
			UI.BlurredBackBufferDeferred blur = m_blurredBackbuffer.GetComponent<UI.BlurredBackBufferDeferred>();
			blur.ExcludeFromBlur(this.gameObject);
			blur.AddCamera(Camera.main);
		}

		void Start()
		{
			UIWidget widget = base.gameObject.GetComponent<UIWidget>();
			widget.SetAnchor(utils.NGUIUtils.UiCam.transform);
			base.useGUILayout = false;
			// Disabling the component stops per-frame updates; the popup still reacts through its
			// button callbacks and OnDestroy.
			base.enabled = false;

			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			metaMap.MetaData metaData = metaMap.MetaData.getMetaData(UserSerialization.ELocation.Home);
			metaMap.MetaMapPlayer enemy = metaData.getPlayer(m_enemyId);

			Transform t;
			utils.NGUIUtils.setLabel(gameObject, "Label Header", enemy.Name);
			utils.NGUIUtils.setLabel(gameObject, "Label Body", Localizer.lookup(m_challenge.Desc));

			// continue handler
			utils.NGUIUtils.setLabel(gameObject, "Label", Localizer.lookup("ui", "continue"));
			utils.NGUIUtils.setClick(gameObject, "Button Close", this.onClose);

			// E.g. rank 4 against a required 5 hides Continue and shows the locked label with
			// value 5; rank 5 or more wires Continue instead.
			if (!canStartChallenge(player))
			{
				t = utils.UnityUtils.getTransform(gameObject, "Button");
				t.gameObject.SetActive(false);

				t = utils.UnityUtils.getTransform(gameObject, "Label Locked");
				t.gameObject.SetActive(true);
				utils.NGUIUtils.setLabel(gameObject, "Label Locked", Localizer.lookup("meta", "entry_noCommandRank", Localizer.sub("value", m_challenge.RequiredCommandRank.ToString())));
			}
			else
			{
				t = utils.UnityUtils.getTransform(gameObject, "Label Locked");
				t.gameObject.SetActive(false);

				// continue handler
				utils.NGUIUtils.setClick(gameObject, "Button", this.onContinue);
			}

			m_mechTemplate = settings.MechTemplate.Templates[m_challenge.Mech];
			GameObject obj = createRig(gameObject, m_mechTemplate, m_challenge);
			// This instance id identifies the display mech when onContinue asks StateDispatcher to
			// animate it.
			m_mechId = obj.GetInstanceID();

			// Dash rigs use the Selected animation with a 1.25 s delay in onContinue; all others
			// use the Chosen animation with 2.0 s.
			m_playSelected = m_mechTemplate.SpecialAbility.StartsWith("Dash");
			metaMap.MetaMapDispatcher.sectorOptions();
			// Saved here and put back in OnDestroy, so the previous back handler returns however
			// the popup is closed.
			m_onBackFurther = Engine.ProcessManager.onBack;
			Engine.ProcessManager.onBack = onBackButton;
		}

		static void playAnim(object data)
		{
			// Destroyed objects compare equal to null under Unity's overloaded operator, so a
			// drone removed during the 0.25 s delay is skipped.
			GameObject go = data is GameObject ? data as GameObject : null;
			if (go != null)
			{
				utils.UnityUtils.playAnimation(go, "Idle02", false);
			}
		}

		private bool canStartChallenge(Player player)
		{
			if (player.CommandRank < m_challenge.RequiredCommandRank)
			{
				return false;
			}

			return true;
		}

		void OnDestroy()
		{
			utils.NGUIUtils.TUTORIAL_SINGULAR = null;
			UI.BlurredBackBufferDeferred.Dispose(m_blurredBackbuffer);
			m_blurredBackbuffer = null;
			Engine.ProcessManager.onBack= m_onBackFurther;
		}

		void onContinue()
		{
			if (m_playSelected)
			{
				units.states.StateDispatcher.instance.OnSetAnimation(m_mechId, units.MechAnimController.EMode.Selected, true, false, -1);
				Engine.ProcessManager.instance.addCallback(1.25f, startAttack);
			}
			else
			{
				units.states.StateDispatcher.instance.OnSetAnimation(m_mechId, units.MechAnimController.EMode.Chosen, true, false, -1);
				Engine.ProcessManager.instance.addCallback(2.0f, startAttack);
			}

			Engine.audio.AudioManager.Instance.queue("startRigChallenge");

			// Hiding Continue keeps a second tap from queueing another attack callback while the
			// animation plays.
			Transform tr = utils.UnityUtils.getTransform(gameObject, "Button");
			tr.gameObject.SetActive(false);

			Engine.audio.AudioManager.Instance.queue(m_mechTemplate.SelectSFX);

			// Holds NGUIUtils.Windows until OnDestroy sets it back to null.
			utils.NGUIUtils.TUTORIAL_SINGULAR = utils.NGUIUtils.Windows;
		}

		void onClose()
		{
			Destroy(gameObject);
		}

		void onBackButton(object data)
		{
			onClose();
		}

		private void startAttack(object data)
		{
			metaMap.MetaMapDispatcher.Instance.OnAttack(m_enemyId, m_sectorId, combat.CombatState.EType.Default);
		}

		public static GameObject createRig(GameObject gameObject, settings.MechTemplate mechTemplate, settings.MetaMap.Challenge challenge = null)
		{
			Vector3 scale = Vector3.one;
			Quaternion rot = Quaternion.identity;
			Vector3 pos = new Vector3(-15,-248,0);

			// Dash rigs get a mirrored scale of 200, and rigs with no challenge or a Drone ability
			// a mirrored 120. Other challenge rigs take scale, rotation and position from the
			// challenge; only that last case replaces the default position (-15, -248, 0).
			if (mechTemplate.SpecialAbility.StartsWith("Dash"))
			{
				scale = new Vector3(-200,200,200);
				rot = Quaternion.Euler(-20, 174, 2.5f);
			}
			else if (challenge == null || mechTemplate.SpecialAbility.StartsWith("Drone"))
			{
				scale = new Vector3(-120, 120, 120);
				rot = Quaternion.Euler(-20, 160, 2.5f);
			}
			else
			{
				scale = challenge.RigScale;
				rot = Quaternion.Euler(challenge.RigRot.x, challenge.RigRot.y, challenge.RigRot.z);
				pos = challenge.RigPos;
			}

			Transform objectHolder = utils.UnityUtils.getTransform(gameObject, "RigObject");

			GameObject obj = units.UnitFactory.createDisplayMech(mechTemplate, objectHolder.gameObject, 120);

			utils.UnityUtils.SetLayer(obj, utils.NGUIUtils.LAYER_FOREGROUND);
			obj.transform.position = Vector3.zero;
			obj.transform.localPosition = pos;
			obj.transform.localRotation = rot;
			obj.transform.localScale = scale;
			// obj is reused for the drone below, so the mech is kept here and is what the method
			// returns.
			GameObject mechObject = obj;

			settings.MechTemplate.applyLoadout(mechTemplate.Loadout, mechTemplate, obj);
			settings.MechTemplate.updateDisplayObject(mechTemplate, obj);

			units.SpecialAbilityTemplate specialTemplate = units.SpecialAbilityTemplate.getTemplate(mechTemplate.SpecialAbility);
			if (mechTemplate.SpecialAbility.StartsWith("Drone"))
			{
				// One drone is placed left of the mech and turned 180 degrees about y. It is
				// tinted with the ability's LUT and set to play Idle02 after 0.25 s.
				Vector3[] positions = new Vector3[] { new Vector3(-250f, 37f, 0f)};
				Quaternion[] rotations = new Quaternion[] { Quaternion.Euler(0, 180, 0) };

				for (int i = 0; i < 1; ++i)
				{
					obj = utils.UnityUtils.createDisplayObject(objectHolder, "units_misc:PlayerDrones/PlayerDrone01", 100);
					utils.UnityUtils.SetLayer(obj, utils.NGUIUtils.LAYER_FOREGROUND);
					obj.transform.position = Vector3.zero;
					obj.transform.localPosition = positions[i];
					obj.transform.localRotation = rotations[i];
					utils.UnityUtils.SetLUT(obj, specialTemplate.LUTIndex);

					Engine.ProcessManager.instance.addCallback(0.25f, playAnim, obj);
				}
			}

			// The popup's Quad takes the special ability's LUT index, so its tint follows the
			// ability.
			Transform t = utils.UnityUtils.getTransform(gameObject, "Quad");
			utils.UnityUtils.SetLUT(t.gameObject, specialTemplate.LUTIndex);

			return mechObject;
		}
	}
}
