/*
 * Defines alliance joining levels, from free_join at zero to closed at three.
 */
namespace world.alliance
{
	public enum InvitationalLevel
	{
		free_join,
		apply_invite,
		invite_only,
		closed
	}
}
