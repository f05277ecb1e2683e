/*
 * Object template for power cells that reads the item name from the PowerCells section of the
 * config it is given.
 */
using System.Collections.Generic;

namespace settings {
  public class PowerCellsTemplate : ObjectTemplate {
    public const string ITEM_NAME = "powerCell";

    public string Item;

    public PowerCellsTemplate(Dictionary<string, object> config) {
      Dictionary<string, object> raw = config["PowerCells"] as Dictionary<string, object>;
      Item = SettingsReader.getPossibleString(raw, "Item");
    }
  }
}
