/*
 * A damaged slot for a mech with no charged power cells; its CreateSlot factory returns a
 * WidescreenInactiveSlot. When a recharge completes for its mech and a cell is active, each update
 * queues a sound and asks the grid to update this mech's slot.
 */
using utils;

namespace world.ui.mechbay
{
	public class NoPowerSlot : DamagedSlot
	{
		private bool m_active;

		public static MechGridSlot CreateSlot()
		{
			return new WidescreenInactiveSlot();
		}

        public override void init(int index)
		{
			base.init(index);

			m_active = false;

			UI.UIDispatcher.Instance.OnMechPowerCellRechargeComplete += onMechPowerCellRechargeComplete;
		}

		public override void dispose(GridSlot newSlot)
		{
            UI.UIDispatcher.Instance.OnMechPowerCellRechargeComplete -= onMechPowerCellRechargeComplete;

			base.dispose(newSlot);
		}

        /// <summary>
        /// m_active is only set by the recharge event handler, so the grid refresh waits for that
        /// event.
        /// </summary>
        public override void update(MechGrid grid, float time)
		{
			base.update(grid, time);

			if (m_active)
			{
				Engine.audio.AudioManager.Instance.queue("hangarRepairExpired", 0);
				grid.updateSlot(Mech);
			}
		}

		public override bool RepairActive
		{
			get 
			{
				return false; 
			}
		}

		/// <summary>
		/// data is the mech id. Only counts of active cells above zero switch the slot to active.
		/// </summary>
		private void onMechPowerCellRechargeComplete(System.Object data)
		{
			if ((string)data == Mech.Id)
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				m_active = player.MechData.numActivePowerCells(Mech.Id, true) > 0;
			}
		}
	}
}
