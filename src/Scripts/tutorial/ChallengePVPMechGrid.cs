using settings;
using UnityEngine;
using world;
using world.ui.mechbay;

namespace Scripts.tutorial
{
	/// <summary>
	/// The line-up of a mech challenge. Its Order puts "-1" first: the challenge's own mech, lent
	/// for the battle, which the player does not own.
	/// </summary>
	public class ChallengePVPMechGrid : PVPMechGrid
	{
		public const string CHALLENGE_MECH_ID = "-1";

		public ChallengePVPMechGrid(GameObject parent) : base(parent)
		{
		}

		protected override Mech getMech(string id)
		{
			if (id == CHALLENGE_MECH_ID)
			{
				MetaMap.Challenge challenge = MetaMap.activeChallenge(combat.CombatState.MetaSectorId);
				Mech mech = new Mech();
				mech.Id = CHALLENGE_MECH_ID;
				mech.Template = MechTemplate.getTemplate(challenge.Mech);
				return mech;
			}
			return base.getMech(id);
		}
	}
}
