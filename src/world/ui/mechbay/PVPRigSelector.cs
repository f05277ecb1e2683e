using System.Collections.Generic;
using UnityEngine;

namespace world.ui.mechbay
{
	/// <summary>
	/// The rig buttons of the deploy screen's loadout: only the rigs chosen for the battle, with a
	/// disabled button for each line-up position left empty.
	/// </summary>
	public class PVPRigSelector : RigSelector
	{
		public PVPRigSelector(GameObject parent) : base(parent)
		{
		}

		protected override List<Mech> getRigs()
		{
			return new List<Mech>(combat.CombatState.Mechs);
		}

		protected override int maxSlots(List<Mech> mechs)
		{
			return Mathf.Max(mechs.Count, MechBayController.Instance.totalSlots());
		}
	}
}
