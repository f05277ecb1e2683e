using Engine;
using Engine.Patterns.Subscription;
using utils;
using world;

namespace units.states.production
{
	/// <summary>
	/// A producer whose produce is ripe, with the icon of its resources over it: a tap (or a
	/// menu's collect, StateUtils.collect) gives the
	/// player getResources(), and the next update succeeds, so production starts again. A tap
	/// with nothing to collect calls unableToCollect.
	/// </summary>
	public class ReadyState : TemplateState
	{
		private int m_id;
		private bool m_collected;
		private world.ui.ResourceIcon m_icon;

		public ReadyState() {
		}

		public override State.EResult enter(object data) {
			m_id = Owner.GetInstanceID();
			m_collected = false;
			WorldDispatcher.instance.onObjectCollect += onCollect;
			m_icon = new world.ui.ResourceIcon(getResources(), Owner, 0f, click);
			return base.enter(data);
		}

		public override State.EResult update(float time) {
			return m_collected ? State.EResult.ESuccess : State.EResult.EContinue;
		}

		public override void exit(Statemachine.EExitState exitState) {
			// At the scene's end the world's dispatcher may be gone first, as the modules allow.
			if (WorldDispatcher.instance != null) {
				WorldDispatcher.instance.onObjectCollect -= onCollect;
			}
			m_icon.dipose();
			m_icon = null;
			base.exit(exitState);
		}

		public override void click() {
			StateUtils.collect(Owner);
			if (!m_collected) {
				unableToCollect();
			}
		}

		/// <summary>
		/// The produce of one cycle: the template's Resources.
		/// </summary>
		protected virtual int[] getResources() {
			return m_objectTemplate.getResources();
		}

		/// <summary>
		/// The label the collected resources are counted under in the player's stats.
		/// </summary>
		protected virtual string CollectLabel {
			get { return m_objectTemplate.Id; }
		}

		/// <summary>
		/// Nothing to collect: the tap opens the structure's menu instead.
		/// </summary>
		protected virtual void unableToCollect() {
			ContextMenuController.Create(Owner, m_objectTemplate, typeof(UpgradableStructureContextMenu));
		}

		private void onCollect(int id, ref bool save) {
			if (id == m_id && !m_collected && give(getResources(), CollectLabel)) {
				m_collected = true;
				save = true;
			}
		}

		/// <summary>
		/// Adds the resources to the home player's; false when they are all zero.
		/// </summary>
		public static bool give(int[] resources, string label) {
			bool given = false;
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			for (int i = 0; i < resources.Length; i++) {
				if (resources[i] > 0) {
					player.updateResources(i, resources[i], Player.EUpdateResourcesContext.Collect, label);
					given = true;
				}
			}
			return given;
		}
	}
}
