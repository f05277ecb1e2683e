using Engine;
using UnityEngine;
using utils;
using world;

namespace units.states.production
{
	/// <summary>
	/// A producer growing its produce: it ripens over the template's MatureTime seconds of world
	/// time from the state's start (saved with the state, so it keeps growing while the game is
	/// closed), then the state succeeds. Collecting before then gives what has grown so far and
	/// starts the growth again.
	/// </summary>
	public class MatureState : TemplateState
	{
		private int m_id;
		private long m_startTime;

		public MatureState() {
		}

		public override State.EResult enter(object data) {
			m_id = Owner.GetInstanceID();
			// A state loaded from the save keeps its saved start time.
			if (Statemachine.EnterState == Statemachine.EEnterState.EFromState) {
				m_startTime = TimeUtils.getWorldTime();
			}
			WorldDispatcher.instance.onObjectCollect += onCollect;
			startIdleAnim();
			base.enter(data);
			return update(0f);
		}

		public override State.EResult update(float time) {
			return Percent >= 1f ? State.EResult.ESuccess : State.EResult.EContinue;
		}

		public override void exit(Statemachine.EExitState exitState) {
			// At the scene's end the world's dispatcher may be gone first, as the modules allow.
			if (WorldDispatcher.instance != null) {
				WorldDispatcher.instance.onObjectCollect -= onCollect;
			}
			base.exit(exitState);
		}

		/// <summary>
		/// While it grows, a tap opens the structure's menu (upgrade, move, sell, info).
		/// </summary>
		public override void click() {
			ContextMenuController.Create(Owner, m_objectTemplate, typeof(UpgradableStructureContextMenu));
		}

		public override string serialize() {
			return m_startTime.ToString();
		}

		public override void deserialize(string[] data) {
			if (data != null && data.Length > 0) {
				long.TryParse(data[0], out m_startTime);
			}
		}

		/// <summary>
		/// How far the produce has grown, 0 to 1.
		/// </summary>
		protected float Percent {
			get {
				if (m_objectTemplate.MatureTime <= 0) {
					return 1f;
				}
				return Mathf.Clamp01((float)(TimeUtils.getWorldTime() - m_startTime) / m_objectTemplate.MatureTime);
			}
		}

		/// <summary>
		/// What has grown so far: the template's Resources times Percent.
		/// </summary>
		protected virtual int[] getResources() {
			int[] resources = m_objectTemplate.getResources();
			float percent = Percent;
			for (int i = 0; i < resources.Length; i++) {
				resources[i] = Mathf.FloorToInt(resources[i] * percent);
			}
			return resources;
		}

		protected virtual void startIdleAnim() {
			UnityUtils.playAnimation(Owner, "Idle", 1f);
			UnityUtils.setRandomAnimationFrame(Owner, "Idle");
		}

		private void onCollect(int id, ref bool save) {
			if (id == m_id && ReadyState.give(getResources(), m_objectTemplate.Id)) {
				m_startTime = TimeUtils.getWorldTime();
				save = true;
			}
		}
	}
}
