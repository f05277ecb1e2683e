using settings;

namespace world.ui.mechbay
{
	/// <summary>
	/// The research screen opened from the loadout for a part or a slot; going back returns to the
	/// loadout on the same tab and part.
	/// </summary>
	public class ResearchFromLoadoutBay : ResearchBay
	{
		private bool m_inventory;
		private ComponentTemplate m_template;

		public ResearchFromLoadoutBay(MechBayController controller, Mech mech, bool inventory, ComponentTemplate template) : base(controller, mech)
		{
			m_inventory = inventory;
			m_template = template;
		}

		protected override string BackButton
		{
			get { return "Button ReverseToLoadout"; }
		}

		/// <summary>
		/// The deploy screen's loadout when a battle is being prepared, the hangar's otherwise.
		/// </summary>
		protected override Bay BackBay()
		{
			if (combat.CombatState.instance != null)
			{
				return new PVPLoadoutBay(m_mechBay, m_inventory, m_template, false);
			}
			return new LoadoutBay(m_mechBay, ComponentList.Topic.Loadout, m_inventory, m_template, false);
		}
	}
}
