/*
 * Defines zone border kinds, numbered from zero in this order: claimed, locked, active.
 */
namespace metaMap.zone
{
	public enum EBorderType
	{
		Claimed,
		Locked,
		Active
	}
}
