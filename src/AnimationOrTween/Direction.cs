/*
 * Defines a play direction with values -1, 0 and +1, so Reverse and Forward differ only in sign
 * and Toggle is zero.
 */
namespace AnimationOrTween
{
	public enum Direction
	{
		Reverse = -1,
		Toggle = 0,
		Forward = 1
	}
}
