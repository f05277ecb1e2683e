/*
 * Stores the per-test configuration from the "abtest" config section. For a test id, it resolves
 * which group the platform promotion manager has assigned and returns that group's settings. A
 * test counts only when it is in the config and the promotion manager returns a promotion of type
 * ABTest for the same id; otherwise both lookups give null.
 */
using System.Collections.Generic;
using utils;

namespace settings {
  public class PromoSettings : SettingsReader {

    public const string AB_TEST_RESOURCE_CONVERSION = "resource_conversion";
    public const string AB_TEST_TIME_CONVERSION = "time_conversion";
    public const string AB_TEST_SMUGGLER_UNLOCK_ITEMS = "smuggler_unlock";
    public const string AB_TEST_RESOURCE_STRUCTURE_EARNINGS = "resource_structure_earnings";
    public const string AB_TEST_IAP_SORTING = "sorting_store_items";
    public const string AB_TEST_COMMAND_SHIP_COSTS = "command_ship_costs";
    public const string AB_TEST_REPAIR_TIMES = "repair_times";
    public const string AB_TEST_5_MINUTE_ARDS = "5_minute_ARDs";
    public const string AB_ARD_COST_PRICING = "ARD_cost_pricing";
    public const string AB_REMINDER_NOTIFS = "reminder_notifs";
    public const string AB_POWER_CELL_PRICES = "power_cell_prices";
    public const string AB_POWER_CELL_RECHARGE_TIME = "power_cell_recharging_timer";
    public const string AB_TEST_IAP_NICE_MESSAGE = "iap_nice_message";
    public const string AB_TEST_RIG_STATUS_BARS = "rig_status_bars";

    /// <summary>
    /// Test id mapped to a dictionary of group name to group settings; Init fills it with a shallow
    /// copy of the config section.
    /// </summary>
    static Dictionary<string, object> m_abTests;

    public PromoSettings() {
    }

    public static void Init(Dictionary<string, object> config) {
      if (!config.ContainsKey("abtest")) {
        Logger.Crash("config does not contain abtest data");
      }
      m_abTests = new Dictionary<string, object>();
      Dictionary<string, object> abTests = config["abtest"] as Dictionary<string, object>;

      foreach (var kvp in abTests) {
        m_abTests[kvp.Key] = kvp.Value;
      }
    }

    /// <summary>
    /// Returns the assigned group name, or null when the id is null, is not in the config, or has
    /// no ABTest promotion.
    /// </summary>
    public static string get_ab_group(string id) {
      if (id != null && m_abTests.ContainsKey(id)) {
        Platform.Promotion promo = Platform.PromoManager.get(id);
        if (promo != null && promo.type == Platform.Promotion.EPromoType.ABTest) {
          return promo.abTestGroup;
        }
      }
      return null;
    }

    public static Dictionary<string, object> get_ab_test_config(string id) {
      if (id != null && m_abTests.ContainsKey(id)) {
        Platform.Promotion promo = Platform.PromoManager.get(id);
        if (promo != null && promo.type == Platform.Promotion.EPromoType.ABTest) {
          string group = promo.abTestGroup;
          if (group != null) {
            // A group assigned by the platform but absent from the config is reported through
            // Logger.Bomb. Example: test repair_times assigned group B returns the settings stored
            // under B.
            if (!(m_abTests[id] as Dictionary<string, object>).ContainsKey(group)) {
              Logger.Bomb("group " + group + " not found in promo " + id);
            }
            return (Dictionary<string, object>)(m_abTests[id] as Dictionary<string, object>)[group];
          }
        }
      }
      return null;
    }
  }
}
