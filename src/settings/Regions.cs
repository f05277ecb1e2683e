/*
 * Loads continents from the "regions" config, each with a UTC offset and a list of countries whose
 * entries also carry country codes, then maps the device locale to a country and a country to its
 * continent.
 */
using System;
using System.Collections.Generic;

namespace settings {
  public class Regions : SettingsReader {
    public static Dictionary<string, List<string>> Templates;
    public static Dictionary<string, string> Codes;
    public static Dictionary<string, int> TimeOffsets;

    public Regions() {
    }

    public static void Init(Dictionary<string, object> config) {
      Dictionary<string, object> regions = (Dictionary<string, object>)config["regions"];

      Templates = new Dictionary<string, List<string>>();
      Codes = new Dictionary<string, string>();
      TimeOffsets = new Dictionary<string, int>();

      foreach (var kvp in regions) {
        Dictionary<string, object> country = kvp.Value as Dictionary<string, object>;
        // Offsets are configured in hours and stored in seconds; an offset of 2 becomes 7200.
        TimeOffsets[kvp.Key] = getPossibleInt(country, "utcOffset") * 60 * 60;
        List<object> countriesRaw = country["countries"] as List<object>;
        Templates[kvp.Key] = new List<string>();
        foreach (object rawCountry in countriesRaw) {
          string fullSettings = rawCountry.ToString();
          // Each entry is a country name followed by its codes, so "France,fr" registers code fr
          // for France; a code listed twice keeps the last country.
          string[] data = fullSettings.Split(CommaDelimiter);
          string countryName = data[0];
          Templates[kvp.Key].Add(countryName);
          for (int i = 1; i < data.Length; i++) {
            Codes[data[i]] = countryName;
          }
        }
      }
    }

    public static string getDeviceRegion() {
      string localeString = Platform.LocaleManager.getCurrentLocale();
      // The last two characters of the locale are taken as the country code and lowercased, so a
      // locale ending in GB looks up gb; a code that is not found falls back to UnitedStates.
      localeString = localeString.Substring(localeString.Length - 2, 2);
      localeString = localeString.ToLower();
      if (Codes.ContainsKey(localeString)) {
        return Codes[localeString];
      }
      return "UnitedStates";
    }

    /// <summary>
    /// Returns the first continent whose list contains the country name, or null when none does.
    /// </summary>
    public static string getContinent(string region) {
      foreach (KeyValuePair<string, List<string>> kvp in Templates) {
        if (kvp.Value.Contains(region)) {
          return kvp.Key;
        }
      }
      return null;
    }
  }
}
