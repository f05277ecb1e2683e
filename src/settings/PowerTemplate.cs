/*
 * Defines combat powers. InitTemplates builds one template per entry of the "powers" config,
 * reading the shared object fields through loadObject and then the power-specific fields,
 * including up to four effect sections. Entries naming a Base are completed from that base after
 * all entries are loaded. Most per-effect methods act on the first non-null effect section in the
 * order DecoyRig, MagneticRift, SpeedBoost, Disable, and that section drives the info lists for
 * the upgrade UI and the unit spawned by execute. The template also builds a display mech with a
 * speed-boost effect and a premium cost that combines resource cost and bribe time.
 */
using System.Collections.Generic;
using world;
using units;
using utils;
using combat;
using Engine;
using UnityEngine;
using System;

namespace settings {
  public class PowerTemplate : ObjectTemplate {
    /// <summary>
    /// Resource cost read from PowerCost; reached only through PowerCost(), which returns a copy,
    /// and through getBuyAndBribeCostAsInfluence.
    /// </summary>
    int[] m_powerCost;

    //Powers - abilities the player can buy and use in combat
    public Dictionary<string, object> DecoyRig;
    public Dictionary<string, object> MagneticRift;
    public Dictionary<string, object> SpeedBoost;
    public Dictionary<string, object> Disable;

    public string Tip;
    public string Icon;
    public float ActiveTime;
    public float Cooldown;

    public int RequiredTier;

    public int UpgradeTime;
    public int RequiredXP;

    /// <summary>
    /// Maps a child power key to its base power key; it exists only during InitTemplates and is set
    /// to null once fillBases has run.
    /// </summary>
    static Dictionary<string, string> Bases;

    public PowerTemplate() {
    }

    //Power Templates
    public static Dictionary<string, PowerTemplate> PowerTemplates = null;

    /// <summary>
    /// Every call rebuilds PowerTemplates from scratch. Base links are only recorded inside the
    /// loop and resolved in fillBases afterwards, so a child may appear before its base in the
    /// config.
    /// </summary>
    public static void InitTemplates(Dictionary<string, object> config) {
      if (!config.ContainsKey("powers")) {
        Logger.Bomb("config does not contain powers data");
      }
      PowerTemplates = new Dictionary<string, PowerTemplate>();
      Bases = new Dictionary<string, string>(32);
      Dictionary<string, object> powers = (Dictionary<string, object>)config["powers"];
      foreach (KeyValuePair<string, object> power in powers) {
        Dictionary<string, object> powerRaw = power.Value as Dictionary<string, object>;
        PowerTemplate template = new PowerTemplate();
        loadObject(template, power.Key, powerRaw);
        template.localiseTags();
        template.m_powerCost = SettingsReader.getPossibleResources(powerRaw, "PowerCost");
        template.Tip = SettingsReader.getPossibleLocale(powerRaw, "Tip");
        template.Icon = SettingsReader.getPossibleString(powerRaw, "Icon");
        template.ActiveTime = SettingsReader.getPossibleFloat(powerRaw, "ActiveTime");
        template.Cooldown = SettingsReader.getPossibleFloat(powerRaw, "Cooldown");
        template.RequiredTier = SettingsReader.getPossibleInt(powerRaw, "RequiredTier");
        template.UpgradeTime = SettingsReader.getPossibleInt(powerRaw, "UpgradeTime");
        template.RequiredXP = SettingsReader.getPossibleInt(powerRaw, "RequiredXP");
        template.DecoyRig = (Dictionary<string, object>)SettingsReader.getPossibleObject(powerRaw, "DecoyRig");
        template.MagneticRift = (Dictionary<string, object>)SettingsReader.getPossibleObject(powerRaw, "MagneticRift");
        template.SpeedBoost = (Dictionary<string, object>)SettingsReader.getPossibleObject(powerRaw, "SpeedBoost");
        template.Disable = (Dictionary<string, object>)SettingsReader.getPossibleObject(powerRaw, "Disable");
        PowerTemplates[power.Key] = template;
        if (powerRaw.ContainsKey("Base")) {
          Bases[power.Key] = powerRaw["Base"].ToString();
        }
      }
      fillBases();
    }

    /// <summary>
    /// Returns a copy so callers can change the array without altering the template's cost.
    /// </summary>
    public int[] PowerCost() {
      return (int[])m_powerCost.Clone();
    }

    /// <summary>
    /// For each child, copyFromBase fills it from its base template, then the child's first
    /// non-null effect section is merged with the base's section of the same kind. A base key with
    /// no template is reported through Logger.Bomb.
    /// </summary>
    static void fillBases() {
      foreach (KeyValuePair<string, string> pair in Bases) {
        if (!PowerTemplates.ContainsKey(pair.Value)) {
          Logger.Bomb("no " + pair.Value + " in base");
        }
        UnityUtils.copyFromBase(PowerTemplates[pair.Value], PowerTemplates[pair.Key]);

        if (PowerTemplates[pair.Key].DecoyRig != null) {
          fillPower(PowerTemplates[pair.Value].DecoyRig, PowerTemplates[pair.Key].DecoyRig);
        }
        else if (PowerTemplates[pair.Key].MagneticRift != null) {
          fillPower(PowerTemplates[pair.Value].MagneticRift, PowerTemplates[pair.Key].MagneticRift);
        }
        else if (PowerTemplates[pair.Key].SpeedBoost != null) {
          fillPower(PowerTemplates[pair.Value].SpeedBoost, PowerTemplates[pair.Key].SpeedBoost);
        }
        else if (PowerTemplates[pair.Key].Disable != null) {
          fillPower(PowerTemplates[pair.Value].Disable, PowerTemplates[pair.Key].Disable);
        }
      }
      Bases = null;
    }

    /// <summary>
    /// Adds the base keys the child lacks and leaves the child's own keys untouched, so child
    /// values override. Example: base {Radius:4, Damage:10} with child {Damage:15} gives
    /// {Damage:15, Radius:4}.
    /// </summary>
    static void fillPower(Dictionary<string, object> bass, Dictionary<string, object> child) {
      foreach (var kvp in bass) {
        if (!child.ContainsKey(kvp.Key)) {
          child[kvp.Key] = kvp.Value;
        }
      }
    }

    public override bool isPower() { return true; }

    /// <summary>
    /// The tier requirement is checked before the shared ObjectTemplate checks and reports
    /// NoCommandRank when the player's tier level is below RequiredTier.
    /// </summary>
    public override Player.EBuyResult canUpgrade(Player player) {
      if (player.Tier.Level < RequiredTier) {
        return Player.EBuyResult.NoCommandRank;
      }
      return base.canUpgrade(player);
    }

    /// <summary>
    /// A power with only a DecoyRig section returns 0.
    /// </summary>
    public float Radius() {
      if (MagneticRift != null) {
        return SettingsReader.getPossibleFloat(MagneticRift, "Radius");
      }
      else if (SpeedBoost != null) {
        return SettingsReader.getPossibleFloat(SpeedBoost, "Radius");
      }
      else if (Disable != null) {
        return SettingsReader.getPossibleFloat(Disable, "Radius");
      }
      return 0;
    }

    /// <summary>
    /// infoIcons, infoLabels and infoValues follow the same branch order and build lists of equal
    /// length that are read side by side by index, so a change to one must be matched in the other
    /// two.
    /// </summary>
    public List<string> infoIcons() {
      List<string> icons = new List<string>();
      if (DecoyRig != null) {
        icons.Add("ic_Defense");
      }
      else if (MagneticRift != null) {
        icons.Add("ic_Range");
        icons.Add("ic_Offense");
      }
      else if (SpeedBoost != null) {
        icons.Add("ic_Speed");
      }
      else if (Disable != null) {
        icons.Add("ic_Range");
      }
      return icons;
    }

    public bool showHighlighted() {
      return Disable != null;
    }

    public List<string> infoLabels() {
      List<string> labels = new List<string>();
      if (DecoyRig != null) {
        labels.Add(Localizer.lookup("ui", "objectUpgrade_healthLabel"));
      }
      else if (MagneticRift != null) {
        labels.Add(Localizer.lookup("ui", "objectUpgrade_powerRadius"));
        labels.Add(Localizer.lookup("ui", "objectUpgrade_damageLabel"));
      }
      else if (SpeedBoost != null) {
        labels.Add(Localizer.lookup("ui", "objectUpgrade_powerSpeed"));
      }
      else if (Disable != null) {
        labels.Add(Localizer.lookup("ui", "objectUpgrade_powerRadius"));
      }
      return labels;
    }

    public List<float> infoValues() {
      List<float> values = new List<float>();
      if (DecoyRig != null) {
        values.Add(SettingsReader.getPossibleFloat(DecoyRig, "Health"));
      }
      else if (MagneticRift != null) {
        values.Add(SettingsReader.getPossibleFloat(MagneticRift, "Radius"));
        values.Add(SettingsReader.getPossibleFloat(MagneticRift, "Damage"));
      }
      else if (SpeedBoost != null) {
        // Shown in display units: SpeedAddition from the config is multiplied by
        // ClientSettings.MechSpeedConversion.
        values.Add(SettingsReader.getPossibleFloat(SpeedBoost, "SpeedAddition") * ClientSettings.MechSpeedConversion);
      }
      else if (Disable != null) {
        values.Add(SettingsReader.getPossibleFloat(Disable, "Radius"));
      }
      return values;
    }

    //EXECUTE EFFECT//////////////////////////////////////////////////////////////////////////////////////////////////
    public void execute(object data) {
      // data must be a boxed Vector3 world position; unboxing anything else throws.
      Vector3 pos = (Vector3)data;
      //pre-generate id so that we can animate immediately before the creation
      int id = 0x0FFF0000 | combat.CombatState.instance.CurrentPowerId;
      // Advancing the counter gives the next power a different id.
      combat.CombatState.instance.CurrentPowerId++;
      // Only decoy and rift powers are moved to a clear grid position near the target; speed boost
      // and disable are placed exactly where requested.
      if (getClearPos()) {
        pos = world.WorldGrid.instance.getClearPos(pos, 0, 0, false, true, false, null);
      }
      if (DecoyRig != null) {
        UnitFactory.CreateDecoyRig(pos, id, this);
      }
      else if (MagneticRift != null) {
        UnitFactory.CreateMagneticRift(pos, id, this);
      }
      else if (SpeedBoost != null) {
        UnitFactory.CreateSpeedBoost(pos, id, this);
      }
      else if (Disable != null) {
        UnitFactory.CreateDisable(pos, id, this);
      }
    }

    /// <summary>
    /// Builds a preview of the home player's first mech with its loadout and a reflective shader,
    /// starting in the move animation, then plays the speed-boost effect on it. The animation speed
    /// is applied 0.1 seconds later through a callback keyed by the mech's instance id.
    /// </summary>
    public GameObject createDisplayObject(Transform parent, float scale, int layer) {
      Player player = Player.getPlayer(UserSerialization.ELocation.Home);
      world.Mech firstMech = player.MechData.getFirstMech();
      GameObject newDisplayMech = UnitFactory.createDisplayMech(firstMech.Template, parent.gameObject, firstMech.Template.DisplayScale * scale);
      MechTemplate.applyLoadout(firstMech, newDisplayMech, false);
      MechTemplate.switchToReflectiveShader(newDisplayMech);
      var animator = newDisplayMech.GetComponent<MechAnimController>();
      animator.InitialMode = MechAnimController.EMode.Move;
      ProcessManager.instance.addCallback(0.1f, onSetAnimSpeed, (newDisplayMech.GetInstanceID()));
      CreateSpeedBoostFX createSpeedBoostFx = new CreateSpeedBoostFX(0, parent, null, true, layer);
      createSpeedBoostFx.Object = newDisplayMech;
      createSpeedBoostFx.execute();

      return newDisplayMech;
    }

    /// <summary>
    /// Premium cost to buy and finish at once: the bribe cost for BuildTime becomes a cost array,
    /// and the premium equivalent of the resource cost is added to slot 2. Example: resources worth
    /// 40 premium and a bribe array holding 25 in slot 2 give 65 in slot 2.
    /// </summary>
    public int[] getBuyAndBribeCostAsInfluence() {
      int cash = Settings.getPremiumAmountForResources(m_powerCost);
      long buildTime = BuildTime;
      int[] cost = CostUtils.createCosts(Settings.powerBribeCost((int)buildTime));
      cost[2] += cash;
      return cost;
    }

    /// <summary>
    /// Runs from the callback scheduled in createDisplayObject; data is the display mech's instance
    /// id, which is given a speed modifier of 2 when a handler is subscribed.
    /// </summary>
    void onSetAnimSpeed(object data) {
      if (units.states.StateDispatcher.instance.OnSpeedModifierUpdated != null) {
        units.states.StateDispatcher.instance.OnSpeedModifierUpdated((int)data, 2f);
      }
    }

    bool getClearPos() {
      return DecoyRig != null || MagneticRift != null;
    }
  }
}
