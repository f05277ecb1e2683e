/*
 * Loads objective definitions from the "objectives" config list into a static list, each holding
 * localized text, a resource reward, and optional trigger and task conditions parsed into nested
 * classes. Callers look a template up by a numeric id string. willTrigger asks whether its unlock
 * conditions hold for a just-built item, and complete asks whether a player has met its task.
 * showMe opens the screen where the task can be worked on, and giveRewards grants the reward to
 * the home player. Init must run before any lookup, because Templates is only created there.
 */
using System.Collections.Generic;
using world;
using utils;
using Engine;

namespace settings {
  public class ObjectivesTemplate : SettingsReader {

    public const string TRACKING_INPROGRESS = "new";
    public const string TRACKING_DONE = "done";
    public const string TRACKING_COLLECT = "collect";
    public const string TRACKING_SHOWME = "showme";

    /// <summary>
    /// Filled by Init in config order; null until Init has run.
    /// </summary>
    public static List<ObjectivesTemplate> Templates;

    /// <summary>
    /// Per-resource amounts indexed by resource type; giveRewards reads only the first three
    /// entries.
    /// </summary>
    public int[] Reward;
    public string Name;
    public string Desc;
    public int Id;

    /// <summary>
    /// Both stay null when the config entry has no Trigger or Task, and then willTrigger, complete
    /// and showMe each return false.
    /// </summary>
    Trigger m_trigger;
    Task m_task;

    public ObjectivesTemplate() {
    }

    /// <summary>
    /// Each call replaces Templates with a fresh list, so running Init again drops the earlier
    /// objectives instead of merging with them.
    /// </summary>
    public static void Init(Dictionary<string, object> config) {
      if (!config.ContainsKey("objectives")) {
        Logger.Bomb("config does not contain objectives data");
      }
      Templates = new List<ObjectivesTemplate>();
      List<object> objectives = (List<object>)config["objectives"];
      foreach (object objective in objectives) {
        Dictionary<string, object> objectiveRaw = (Dictionary<string, object>)objective;
        ObjectivesTemplate template = new ObjectivesTemplate();
        template.Name = SettingsReader.getPossibleLocale(objectiveRaw, "Name");
        template.Desc = SettingsReader.getPossibleLocale(objectiveRaw, "Desc");
        template.Id = SettingsReader.getPossibleInt(objectiveRaw, "Id");
        template.Reward = SettingsReader.getPossibleResources(objectiveRaw, "Reward");
        if (objectiveRaw.ContainsKey("Trigger")) {
          template.m_trigger = new Trigger(objectiveRaw["Trigger"] as Dictionary<string, object>);
        }
        if (objectiveRaw.ContainsKey("Task")) {
          template.m_task = new Task(objectiveRaw["Task"] as Dictionary<string, object>);
        }
        Templates.Add(template);
      }
    }

    /// <summary>
    /// Linear search over Templates. idStr must be a decimal integer or int.Parse throws
    /// FormatException, an unknown id yields null, and if two objectives share an Id the first one
    /// loaded wins.
    /// </summary>
    public static ObjectivesTemplate getTemplate(string idStr) {
      int id = int.Parse(idStr);
      foreach (ObjectivesTemplate template in Templates) {
        if (template.Id == id) {
          return template;
        }
      }
      return null;
    }

    /// <summary>
    /// built is handed to the trigger as the id of the item just built; null checks only the
    /// conditions that do not involve a build.
    /// </summary>
    public bool willTrigger(string built) {
      if (m_trigger != null) {
        return m_trigger.trigger(built);
      }
      return false;
    }

    public bool complete(Player player) {
      if (m_task != null) {
        return m_task.complete(player);
      }
      return false;
    }

    /// <summary>
    /// Always grants to the home player. Zero entries are skipped, so only nonzero amounts reach
    /// updateResources, each tagged with the ObjectiveReward context and this objective's Id.
    /// </summary>
    public void giveRewards() {
      Player player = Player.getPlayer(UserSerialization.ELocation.Home);
      for (var i = 0; i < 3; i++) {
        if (Reward[i] != 0) {
          player.updateResources(i, Reward[i], Player.EUpdateResourcesContext.ObjectiveReward, Id.ToString());
        }
      }
    }

    public bool showMe() {
      if (m_task != null) {
        return m_task.showMe();
      }
      return false;
    }

    /// <summary>
    /// Unlock conditions; a zero or false field means that condition is not required, and trigger
    /// succeeds only when every configured condition holds.
    /// </summary>
    class Trigger {
      public string Build;
      public int CommandRank;
      public int CommandShipLevel;
      public int RigLevel;
      public bool Alliance;

      public Trigger(Dictionary<string, object> data) {
        CommandRank = SettingsReader.getPossibleInt(data, "CommandRank");
        CommandShipLevel = SettingsReader.getPossibleInt(data, "CommandShipLevel");
        RigLevel = SettingsReader.getPossibleInt(data, "RigLevel");
        Build = SettingsReader.getPossibleString(data, "Build");
        Alliance = SettingsReader.getPossibleBool(data, "Alliance");
      }

      /// <summary>
      /// Checks run in order and the first one that fails returns false. Example: CommandRank 5
      /// with the player at rank 4 fails at once, while CommandRank 0 skips that check entirely.
      /// </summary>
      public bool trigger(string id) {
        Player player = Player.getPlayer(UserSerialization.ELocation.Home);
        if (CommandRank > 0 && player.CommandRank < CommandRank) {
          return false;
        }
        if (CommandShipLevel != 0 && meta.SessionStatus.CommandShipLevel < CommandShipLevel) {
          return false;
        }
        if (RigLevel != 0) {
          int level = player.MechData.getHighestLevel(null);
          if (level < RigLevel) {
            return false;
          }
        }
        // The build condition applies only when both a built id and Build are present, and it
        // compares Build with UpgradeMatrix.getRoot of the built id rather than with the id
        // itself.
        if (id != null && Build != null) {
          string root = UpgradeMatrix.getRoot(id);
          if (Build != root) {
            return false;
          }
        }
        // Alliance objectives need both the alliance unlock rank and tutorial entry 22 marked
        // done.
        if (Alliance) {
          if (player.CommandRank < Settings.AllianceUnlockCR) {
            return false;
          }
          if (!player.TutorialData.isDone(22)) {
            return false;
          }
        }
        return true;
      }
    }

    /// <summary>
    /// Completion condition: either a command rank to reach, or an Id naming a mech, a building, a
    /// loadout component type or the literal "alliance", qualified by Level and Count.
    /// </summary>
    class Task {
      public string Id;
      public int CommandRank;
      public int Level;
      public int Count;

      public Task(Dictionary<string, object> data) {
        Id = SettingsReader.getPossibleString(data, "Id");
        CommandRank = SettingsReader.getPossibleInt(data, "CommandRank");
        Level = SettingsReader.getPossibleInt(data, "Level");
        Count = SettingsReader.getPossibleInt(data, "Count");
      }

      /// <summary>
      /// A positive CommandRank decides the whole check: Id is then ignored, and the task completes
      /// once the player's rank is at least CommandRank. Otherwise Id is classified by trying mech
      /// templates, then object templates, then loadout slots, then "alliance", and the first kind
      /// that matches decides.
      /// </summary>
      public bool complete(Player player) {
        if (CommandRank > 0) {
          if (player.CommandRank >= CommandRank) {
            return true;
          }
        }
        else if (Id != null) {
          if (MechTemplate.Templates.ContainsKey(Id)) {
            // A mech task with Level 0 never completes.
            if (Level != 0) {// is complete mecha part
              int level = player.MechData.getHighestLevel(MechTemplate.Templates[Id]);
              return level >= Level;
            }
          } else if (ObjectTemplate.Templates.ContainsKey(Id)) {// is complete building
            // Walls are counted through WallManager. Other buildings use countLevels when Level is
            // set and count otherwise. Example: Count 3 on a wall Id completes once countWalls
            // reports three.
            if (Count != 0) {
              int count = 0;
              ObjectTemplate template = ObjectTemplate.Templates[Id];
              if (template.isWall()) {
                count = WallManager.Instance.countWalls(Id);
              }
              else if (Level != 0) {
                count = ObjectManager.instance.countLevels(Id, Level, true);
              }
              else {
                count = ObjectManager.instance.count(Id, true, false, false, true);
              }
              return count >= Count;
            }
          } else if (BalanceSettings.getLoadoutSlot(Id) != null) {// is complete mecha component
            // For components, Count takes precedence over Level: with Count set, the inventory
            // total of that component type decides; otherwise the highest level of the matching
            // loadout slot is compared with Level.
            if (Count != 0) {
              int count = countComponents(Id);
              return count >= Count;
            } else if (Level != 0) {
              int level = player.MechData.getHighestComponentSlotLevel(Player.getComponentTypeIndex(Id));
              return level >= Level;
            }
          }
          else if (Id == "alliance") {
            return player.Alliance != null;
          }
        }
        return false;
      }

      /// <summary>
      /// Sums inventory counts over every inventory key that has a component template of the given
      /// Type; keys without a component template are skipped.
      /// </summary>
      int countComponents(string type) {
        int count = 0;
        Player player = Player.getPlayer(UserSerialization.ELocation.Home);
        foreach (var kvp in player.Inventory) {
          if (ComponentTemplate.ComponentTemplates.ContainsKey(kvp.Key)) {
            ComponentTemplate component = ComponentTemplate.ComponentTemplates[kvp.Key];
            if (component.Type == type) {
              count += player.inventoryCount(kvp.Key);
            }
          }
        }
        return count;
      }

      /// <summary>
      /// Follows the same classification order as complete and opens the matching screen, returning
      /// true once a screen is opened; for buildings it returns whatever showObject reports.
      /// </summary>
      public bool showMe() {
        if (CommandRank > 0) {
          world.WorldDispatcher.instance.OnUpgradeRank();
          return true;
        }
        if (Id != null) {
          if (MechTemplate.Templates.ContainsKey(Id)) {
            world.ui.mechbay.MechBayController.Create(false, null, "Button Research", MechTemplate.Templates[Id], "hangar_home");
            return true;
          }
          if (ObjectTemplate.Templates.ContainsKey(Id)) {
            return utils.GameUtils.showObject(ObjectTemplate.getTemplate(Id), "ui:upgrade");
          }
          if (BalanceSettings.getLoadoutSlot(Id) != null) {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            string type = "Button Research";
            int level = player.MechData.getHighestComponentSlotLevel(Player.getComponentTypeIndex(Id));
            // Quantity tasks open the loadout tab only once the slot has a level above zero;
            // before that the research tab is shown.
            if (Count != 0 && level > 0) {
              type = "Button Loadout";
            }
            world.ui.mechbay.MechBayController.Create(false, null, type, null, "hangar_home");
            return true;
          }
          if (Id == "alliance") {
            UI.UIDispatcher.displayAlliance(null);
            return true;
          }
        }
        return false;
      }
    }
  }
}
