/*
 * Defines chat room kinds: four fixed rooms numbered 0 to 3, then ten custom slots numbered 4 to
 * 13.
 */
namespace daltezo.chat
{
	public enum EChatRoom
	{
		PRIVATE,
		GLOBAL,
		ALLIANCE,
		SYSTEM,
		CUSTOM_00,
		CUSTOM_01,
		CUSTOM_02,
		CUSTOM_03,
		CUSTOM_04,
		CUSTOM_05,
		CUSTOM_06,
		CUSTOM_07,
		CUSTOM_08,
		CUSTOM_09
	}
}
