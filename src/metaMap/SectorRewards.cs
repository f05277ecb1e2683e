using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// A reward sector the player controls. Its menu starts the operation that yields the rewards
	/// (rpc.Meta.start_operation) or the upgrade of the operation to its next level
	/// (rpc.Meta.start_operation_upgrade). When the player no longer owns a sector next to it the
	/// rewards lock again (failure).
	/// </summary>
	public class SectorRewards : SectorState
	{
		private string m_upgrade;
		private string m_choice;

		public SectorRewards(int sectorId, string operation, string pendingLocked, string upgrade)
			: base(sectorId, operation, pendingLocked)
		{
			m_upgrade = upgrade;
		}

		protected override string ModelUrl { get { return sector().operationModelURL(); } }

		protected override Color getOutlineColor()
		{
			return OWNED_OUTLINE;
		}

		public override string Success
		{
			get
			{
				return m_choice != null ? m_choice : base.Success;
			}
		}

		public override State.EResult enter(object data)
		{
			m_choice = null;
			return base.enter(data);
		}

		public override State.EResult update(float time)
		{
			string key = pollStored(time);
			if (key != null && m_choice == null && (key == Failure || !neighbourOwned()))
			{
				next(Failure);
				return State.EResult.EFailure;
			}

			// A refused start leaves the rewards as they are.
			State.EResult result = serverResult(time);
			if (result == State.EResult.EFailure)
			{
				m_choice = null;
				return State.EResult.EContinue;
			}
			return result;
		}

		public override void click()
		{
			int level = metaData().getSectorLevel(m_sectorId);
			SectorOptions options = createOptions(text("sectorRewards_body"));
			if (level < MetaMap.getOperationLevelCount(m_sectorId))
			{
				// The menu lays out buttons with a cost first.
				options.ButtonLabels[0] = text("sectorRewards_upgrade");
				// The current level's UpgradeCost is the price of the next level.
				options.ButtonCosts[0] = MetaMap.getOperationLevel(m_sectorId, level).UpgradeCost;
				options.OnButton1 = showUpgrade;
				options.ButtonLabels[1] = text("sectorRewards_start");
				options.OnButton2 = startOperation;
			}
			else
			{
				options.ButtonLabels[0] = text("sectorRewards_start");
				options.OnButton1 = startOperation;
			}
		}

		private void startOperation()
		{
			if (m_choice == null)
			{
				m_choice = base.Success;
				long time = now();
				long duration = (long)MetaMap.getOperationLevel(m_sectorId, metaData().getSectorLevel(m_sectorId)).Duration;
				send(rpc.Meta.start_operation(m_sectorId, next(m_choice, time, duration, -1), time, null));
			}
		}

		/// <summary>
		/// The upgrade's window: it takes the price and then starts the upgrade.
		/// </summary>
		private void showUpgrade()
		{
			UpgradeOperationController.Create(m_sectorId, startUpgrade);
		}

		private void startUpgrade()
		{
			if (m_choice == null)
			{
				m_choice = m_upgrade;
				long time = now();
				next(m_choice, time, (long)MetaMap.getOperationUpgradeDuration(m_sectorId), -1);
				send(rpc.Meta.start_operation_upgrade(m_sectorId, time, player().resources()));
			}
		}
	}
}
