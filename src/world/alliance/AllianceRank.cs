/*
 * Defines alliance ranks numbered 0 to 3, from none to leader.
 */
namespace world.alliance
{
	public enum AllianceRank
	{
		none,
		member,
		vice_leader,
		leader
	}
}
