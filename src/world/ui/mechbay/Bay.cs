/*
 * Defines the base class for the hangar's sub-screens, the challenge variants of the PvP bay and
 * controller, and a background texture scroller. A Bay binds either to a named child of the
 * controller's screen, which it activates, or to the whole screen. While a bay is current, the
 * controller calls its virtual hooks. dispose restores the saved back-button handler only when
 * this bay's handler is still the registered one. The challenge classes swap in challenge slot
 * groups, grid and order, and resolve the mech id "-1" to the grid's first mech.
 */
using UI;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using rpc;
using utils;
using settings;
using Engine;
using tutorial;
using Scripts.tutorial;
using combat;
using units;

namespace world.ui.mechbay {
	public class BackgroundScroller : MonoBehaviour {
		public Transform Parent;
		private UITexture m_texture;

		void Start() {
			m_texture = gameObject.GetComponent<UITexture>();
		}

		/// <summary>
		/// Moves the texture's horizontal UV offset opposite to Parent's local x. Example: Parent
		/// at x 1000 gives uv x -0.05, five percent of the texture width.
		/// </summary>
		void Update() {
			Rect uvRect = m_texture.uvRect;
			uvRect.x = Parent.localPosition.x * -0.00005f;
			m_texture.uvRect = uvRect;
		}
	}

	public class Bay {
		protected MechBayController m_mechBay;
		protected GameObject m_screen;
		protected ProcessManager.Callback m_onBackFurther;
		protected bool m_updated;

		public Bay(MechBayController controller) {
			m_mechBay = controller;
			// ScreenName is a virtual call made from the base constructor, so an override runs
			// before the subclass constructor body and cannot rely on that subclass's fields.
			if (ScreenName != null) {
				m_screen = UnityUtils.getTransform(m_mechBay.Screen, ScreenName).gameObject;
				m_screen.SetActive(true);
			} else {
				m_screen = m_mechBay.Screen;
			}
		}

		public virtual void dispose(Bay bay){
			if (m_onBackFurther != null) {
				// The saved handler is restored only while this bay's onBackButton is still
				// registered, so a handler installed later by another screen is left in place.
				if (ProcessManager.onBack == onBackButton) {
					ProcessManager.setOnBack(m_onBackFurther);
				}
				m_onBackFurther = null;
			}
			m_mechBay = null;
			m_screen = null;
		}

		public virtual void update(float time){
			m_updated = true;
		}

		public virtual void setCurrent() {}

		public virtual void slotUpdated() {}

		public virtual void mechRepaired() {}

		public virtual void updateMech() {}

		public MechBayController MechBay {get{return m_mechBay;}}

		protected void setCurrentBay(Bay bay) {
			if (m_mechBay == null) {
				Logger.Crash("setCurrentBay null m_mechBay");
			} else {
				m_mechBay.setCurrentBay(bay);
			}
		}

		protected virtual string ScreenName {
			get {
				return null;
			}
		}

		public virtual bool ShowMechStatus {get { return true; }}

		protected virtual void onBackButton(object data){}
	}

	public class ChallengePVPBay : PVPBay {

		public ChallengePVPBay(MechBayController controller, string startingMechId) : base(controller, startingMechId) { }

		protected override bool continueToCombat() {
			return true;
		}

		protected override PVPSlotGroup createSlotGroup(GameObject screen, PVPBay bay, string group) {
			return new ChallengePVPSlotGroup(screen, bay, group);
		}

		protected override Mech getMech(Player player, string mechId) {
			// "-1" is the placeholder that ChallengeOrder puts in the first position; it resolves
			// to the grid's first mech.
			if (mechId == "-1") {
				return m_mechBay.MechGrid.getAt(0);
			}
			return base.getMech(player, mechId);
		}

		protected override void saveOrder() {}

		/// <summary>
		/// Slot clicks pass through only when the active challenge has no fixed Order, and then
		/// only for slots above 0, so slot 0 never changes.
		/// </summary>
		protected override void onMechSlotClicked(object data) {
			MetaMap.Challenge challenge = MetaMap.activeChallenge(CombatState.MetaSectorId);
			if (challenge.Order == null) {
				int slot = (int)data;
				if (slot > 0) {
					base.onMechSlotClicked(data);
				}
			}
		}
	}

	public class ChallengePVPMechBayController : PVPMechBayController {

		protected override MechGrid createMechGrid(GameObject parent) {
			return new ChallengePVPMechGrid(parent);
		}

		public override Order initOrder() {
			return new ChallengeOrder();
		}
	}
}
