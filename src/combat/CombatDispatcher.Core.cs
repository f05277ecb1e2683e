using UnityEngine;
using units;

namespace combat
{
	public partial class CombatDispatcher
	{
		/// <summary>
		/// Handed to the OnSpecialAbilityStart listeners: the unit's listener fills in the ability
		/// it starts and where it stands.
		/// </summary>
		public class SpecialAbilityData
		{
			public SpecialAbility ability;
			public Vector3 position;
		}
	}
}
