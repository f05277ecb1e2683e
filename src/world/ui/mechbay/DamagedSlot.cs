using UnityEngine;
using utils;

namespace world.ui.mechbay
{
	/// <summary>
	/// A mech below full health. The card shows the damage and, while RepairActive, a repair button
	/// that asks the bay for a paid repair. Once the mech is whole again the grid is asked to rebuild
	/// the slot as a plain one.
	/// </summary>
	public class DamagedSlot : MechGridSlot
	{
		private const float CHECK_TIME = 0.5f;
		private float m_checkTimeout = 0f;

		public virtual bool RepairActive
		{
			get { return true; }
		}

		protected virtual string StateName
		{
			get { return "Damaged"; }
		}

		public override void init(int index)
		{
			base.init(index);

			m_checkTimeout = CHECK_TIME;
			UnityUtils.setActive(UnityUtils.getTransform(Slot, StateName), true);

			Transform repair = UnityUtils.getTransform(Slot, "Button Repair");
			if (repair != null)
			{
				repair.gameObject.SetActive(RepairActive);
				if (RepairActive)
				{
					NGUIUtils.setClick(repair.gameObject, onRepairClicked, true);
				}
			}
			updateState();
		}

		public override void dispose(GridSlot newSlot)
		{
			if (Slot != null)
			{
				UnityUtils.setActive(UnityUtils.getTransform(Slot, StateName), false);
				Transform repair = UnityUtils.getTransform(Slot, "Button Repair");
				if (repair != null)
				{
					NGUIUtils.setClick(repair.gameObject, onRepairClicked, false);
					repair.gameObject.SetActive(false);
				}
				// A card handed on (the mech repaired) shows the mech's state now.
				if (newSlot != null)
				{
					updateState();
				}
			}
			base.dispose(newSlot);
		}

		public override void update(MechGrid grid, float time)
		{
			base.update(grid, time);

			m_checkTimeout -= time;
			if (m_checkTimeout <= 0f)
			{
				m_checkTimeout = CHECK_TIME;
				updateState();
				if (Healed)
				{
					grid.updateSlot(Mech);
				}
			}
		}

		/// <summary>
		/// True once the slot no longer matches the mech's state.
		/// </summary>
		protected virtual bool Healed
		{
			get
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				return player.MechHealthPercentage(Mech) >= 1f;
			}
		}

		/// <summary>
		/// The health bar and status label of the card.
		/// </summary>
		protected virtual void updateState()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			NGUIUtils.setLabel(Slot, "Label Status", player.getHealthStateName(Mech, true));
			Transform bar = UnityUtils.getTransform(Slot, "Progress Bar");
			if (bar != null)
			{
				UIProgressBar pb = bar.GetComponent<UIProgressBar>();
				if (pb != null)
				{
					pb.value = player.MechHealthPercentage(Mech);
				}
			}
		}

		/// <summary>
		/// The line-up's bay hears the bribe and offers it; the home bay, which does not, repairs
		/// here.
		/// </summary>
		private void onRepairClicked()
		{
			if (UI.UIDispatcher.Instance.OnWidescreenStartMechBribe != null)
			{
				UI.UIDispatcher.Instance.OnWidescreenStartMechBribe(Mech);
			}
			else
			{
				repair();
			}
		}

		/// <summary>
		/// A damaged mech gets the repair screen.
		/// </summary>
		protected virtual void repair()
		{
			RepairMechController.Create(Mech);
		}
	}
}
