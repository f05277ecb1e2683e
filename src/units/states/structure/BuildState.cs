using Engine;
using settings;
using UnityEngine;
using utils;
using world;

namespace units.states.structure
{
	/// <summary>
	/// A structure being built: it stands in scaffolding (fx) with a progress bar over it for the
	/// template's BuildTime seconds of world time from the state's start (saved with the state),
	/// then the state succeeds and the world hears OnBuilt. While it runs it answers OnBuilding,
	/// and the build can be finished at once for influence (OnGetBypassCost, OnBypass), at
	/// CostPerSecond of the time left, which the server hears with the structure standing.
	/// </summary>
	public class BuildState : TemplateState
	{
		/// <summary>
		/// The updates run since the state was entered.
		/// </summary>
		protected int m_updates;

		private int m_id;
		private long m_startTime;
		private bool m_bypassed;
		private ProgressBar m_bar;
		private GameObject m_scaffolding;

		public BuildState()
		{
		}

		public override State.EResult enter(object data) {
			m_id = Owner.GetInstanceID();
			// A state loaded from the save keeps its saved start time.
			if (Statemachine.EnterState == Statemachine.EEnterState.EFromState) {
				m_startTime = TimeUtils.getWorldTime();
			}
			m_updates = 0;
			m_bypassed = false;
			StateDispatcher.instance.OnBuilding += onBuilding;
			StateDispatcher.instance.OnBypass += onBypass;
			StateDispatcher.instance.OnGetBypassCost += onGetBypassCost;
			// A build that ended while the game was closed puts up no scaffolding.
			if (Remaining > 0) {
				fx(true);
			}
			m_bar = new ProgressBar();
			m_bar.init(Owner);
			base.enter(data);
			return update(0f);
		}

		public override State.EResult update(float time) {
			m_updates++;
			long remaining = Remaining;
			if (m_bypassed || remaining <= 0) {
				return State.EResult.ESuccess;
			}
			m_bar.Value = 1f - (float)remaining / m_objectTemplate.BuildTime;
			return State.EResult.EContinue;
		}

		public override void exit(Statemachine.EExitState exitState) {
			StateDispatcher.instance.OnBuilding -= onBuilding;
			StateDispatcher.instance.OnBypass -= onBypass;
			StateDispatcher.instance.OnGetBypassCost -= onGetBypassCost;
			fx(false);
			m_bar.dispose();
			m_bar = null;
			if (exitState == Statemachine.EExitState.EFromState && StateDispatcher.instance.OnBuilt != null) {
				StateDispatcher.instance.OnBuilt(m_id, null);
			}
			base.exit(exitState);
		}

		public override string serialize() {
			return m_startTime.ToString();
		}

		public override void deserialize(string[] data) {
			if (data != null && data.Length > 0) {
				long.TryParse(data[0], out m_startTime);
			}
		}

		public override void click() {
			ContextMenuController.Create(Owner, m_objectTemplate, typeof(BuildContextMenu));
		}

		/// <summary>
		/// Seconds of building left.
		/// </summary>
		private long Remaining {
			get { return m_objectTemplate.BuildTime - (TimeUtils.getWorldTime() - m_startTime); }
		}

		/// <summary>
		/// The influence it costs to skip that many seconds of building.
		/// </summary>
		protected virtual int CostPerSecond(int seconds) {
			return Settings.buildBribeCost(seconds);
		}

		/// <summary>
		/// Puts the structure in its building scaffolding (start) or packs the scaffolding up.
		/// </summary>
		protected virtual void fx(bool start) {
			if (start) {
				m_scaffolding = UnitFactory.CreateScaffolding(Owner, m_objectTemplate.Size, false);
			}
			else if (m_scaffolding != null) {
				m_scaffolding.SendMessage("PackUp");
				m_scaffolding = null;
			}
		}

		protected virtual void onBuilding(int id, ref object data) {
			if (id == m_id) {
				data = true;
			}
		}

		private void onGetBypassCost(int id, ref object data) {
			if (id == m_id) {
				data = CostUtils.createCosts(CostPerSecond((int)System.Math.Max(Remaining, 0)));
			}
		}

		private void onBypass(int id, object data) {
			if (id != m_id) {
				return;
			}
			int[] cost = CostUtils.createCosts(CostPerSecond((int)System.Math.Max(Remaining, 0)));
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			if (player.spend(cost, Player.EUpdateResourcesContext.SpeedupBuild) == Player.EBuyResult.Success) {
				m_bypassed = true;
				rpc.World.finish(Engine.Patterns.Subscription.StateUtils.entry(Owner), cost, player.resources());
			}
		}
	}
}
