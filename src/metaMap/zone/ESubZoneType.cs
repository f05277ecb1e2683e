/*
 * Defines sub zone kinds; unlike EBorderType, Active comes before Locked here, so the numbers for
 * those two names differ between the enums.
 */
namespace metaMap.zone
{
	public enum ESubZoneType
	{
		Claimed,
		Active,
		Locked,
		Ocean,
		Empty
	}
}
