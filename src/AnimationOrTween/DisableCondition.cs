/*
 * Defines when to disable, matching Direction's numbers: -1 means after reverse, 1 after forward,
 * and 0 means never.
 */
namespace AnimationOrTween
{
	public enum DisableCondition
	{
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1
	}
}
