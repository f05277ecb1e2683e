using System.Collections.Generic;

namespace combat
{
	/// <summary>
	/// The player's mechs that are selected in combat, by instance id. Each one selected or let go
	/// is told to the HUD (CombatDispatcher.OnCharacterSelected, OnCharacterDeselected).
	/// </summary>
	public class GroupControl
	{
		public static GroupControl instance = new GroupControl();

		public List<int> SelectedUnits = new List<int>();

		public void addToSelected(int id)
		{
			if (SelectedUnits.Contains(id))
			{
				return;
			}
			SelectedUnits.Add(id);
			if (CombatDispatcher.instance.OnCharacterSelected != null)
			{
				CombatDispatcher.instance.OnCharacterSelected(id);
			}
		}

		public void removeFromSelected(int id)
		{
			if (SelectedUnits.Remove(id) && CombatDispatcher.instance.OnCharacterDeselected != null)
			{
				CombatDispatcher.instance.OnCharacterDeselected(id);
			}
		}

		public bool isSelected(int id)
		{
			return SelectedUnits.Contains(id);
		}

		/// <summary>
		/// Every mech is let go, so no selection shows any more (at the battle's end, and before a
		/// mech is selected alone).
		/// </summary>
		public void hide()
		{
			while (SelectedUnits.Count > 0)
			{
				removeFromSelected(SelectedUnits[SelectedUnits.Count - 1]);
			}
		}
	}
}
