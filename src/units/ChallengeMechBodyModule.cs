namespace units
{
	/// <summary>
	/// The body of a mech in a mech challenge: challenges are fought with fully repaired mechs,
	/// so no damage from earlier battles is carried in.
	/// </summary>
	public class ChallengeMechBodyModule : MechBodyModule
	{
		protected override float carriedDamage()
		{
			return 0f;
		}
	}
}
