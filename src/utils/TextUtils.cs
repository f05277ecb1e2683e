namespace utils
{
	public class TextUtils
	{
		/// <summary>
		/// An amount of a resource (-1 XP, 0 plasma, 1 credits, ...) as the labels show it, in whole units.
		/// </summary>
		public static string getResourceString(int resource, float amount)
		{
			return Localizer.formatNumber((int)amount);
		}
	}
}
