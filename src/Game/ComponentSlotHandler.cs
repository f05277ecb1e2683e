using settings;
using UnityEngine;
using utils;
using world;
using world.ui;

namespace Game
{
	/// <summary>
	/// Base of the research tree's buttons for a loadout slot of a mech: Slot and Mech are set
	/// before init.
	/// </summary>
	public abstract class ComponentSlotHandler : TierGrid.Handler
	{
		public Mech Mech;
		public BalanceSettings.LoadoutSlot Slot;

		public ComponentSlotHandler(GameObject button, TierPage page) : base(button, page)
		{
		}

		/// <summary>
		/// A button whose page item has been recycled away is gone: the handler then lets go at
		/// once.
		/// </summary>
		public override void init()
		{
			base.init();
			if (Button == null)
			{
				dispose();
			}
		}

		protected override void clicked()
		{
			Engine.audio.AudioManager.Instance.queue("researchClick", 0);
		}

		/// <summary>
		/// The slot's name at level, as the loadout shows it ("Weapon II").
		/// </summary>
		protected string getName(string slotName, int level)
		{
			return ComponentTemplate.componentHeader(slotName, level);
		}
	}
}
