using System.Globalization;

namespace Platform
{
	/// <summary>
	/// The device's locale.
	/// </summary>
	public class LocaleManager
	{
		/// <summary>
		/// As the device gives it, such as "en_US"; the invariant culture (no locale set) reads as "en_US".
		/// </summary>
		public static string getCurrentLocale()
		{
			string name = CultureInfo.CurrentCulture.Name;
			if (name.Length == 0) {
				name = "en-US";
			}
			return name.Replace('-', '_');
		}
	}
}
