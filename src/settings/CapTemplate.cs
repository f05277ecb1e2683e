/*
 * Reads named cap sets from the "capSets" config. Each set lists object ids that share one build
 * limit, plus ordered levels that give a Max and the inventory items that unlock that level. The
 * static queries find a template's set by its upgrade root and take the highest level the Home
 * player qualifies for. They count existing objects across the whole set and compare that count
 * with the level's Max. This is how purchase validity, menu text, icons and limits by command rank
 * are derived. Templates is keyed by the config key, and the queries take the first matching set
 * in dictionary enumeration order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using world;
using units.states;

// CapTemplates allow you to limit the number of objects purchased or built by resources, or levels.

namespace settings{
  public class CapTemplate : SettingsReader {
    
    public static Dictionary<string, CapTemplate> Templates = new Dictionary<string, CapTemplate>(12);
    public string Name;
    public string Icon;

    /// <summary>
    /// Levels keep their config order, and getLevel and getMax treat a later index as a higher
    /// level.
    /// </summary>
    private class Level{
      public int Max;
      public string[] Requires;
    }
    private string[] Objects;
    private List<Level> Levels;
    
    /// <summary>
    /// Templates is created at declaration and is not cleared here, so a repeated call overwrites
    /// sets with the same key and keeps any others. Every set must have a "Levels" list.
    /// </summary>
    public static void Init(Dictionary<string, System.Object> config) { 
      if (!config.ContainsKey("capSets")){
        Logger.Crash("config does not contain capSets data"); 
      }
      var levels = (Dictionary<string, System.Object>)config["capSets"];
      foreach (var k in levels){
        var configByTag = (Dictionary<string, System.Object>)k.Value;

        var configLevels = (List<System.Object>)configByTag["Levels"];
        
        var template = new CapTemplate();
        template.Objects = getPossibleStringArray(configByTag, "Templates");
        template.Icon = getPossibleString(configByTag, "Icon");
        template.Name = getPossibleLocale(configByTag, "Name");
        template.Levels = new List<Level>();
        
        foreach(var configEntry in configLevels) {
          var cl = (Dictionary<string, System.Object>)configEntry;

          var level = new Level();
          level.Max = getPossibleInt(cl, "Max");
          level.Requires = getPossibleStringArray(cl, "Requires");
          template.Levels.Add(level);
        }
        
        Templates[k.Key] = template;
      }
    }
    
    public static string[] getObjects(CapTemplate template){
      return template.Objects;
    }
    
    // Given a ObjectTemplate, retrieve any cap sets associated with PurchasableStructures that require that template
    public static List<CapInfo> getCapInfo(ObjectTemplate template, bool nameMandatory){
      List<CapInfo> templateInfo = new List<CapInfo>();
      
      foreach(var iter in Templates) {
        var capTemplate = iter.Value;
        
        int levelIndex = 0;
        foreach(var level in capTemplate.Levels) {
          if (nameMandatory && capTemplate.Name == null){
            continue;
          }
          
          if (level.Requires != null &&
              Array.IndexOf<string>(level.Requires, template.Id) >= 0 ){//its a cap for this template
                
            int nextIndex = Mathf.Min(levelIndex + 1, capTemplate.Levels.Count - 1);
            int beforeIndex = Mathf.Min(Mathf.Max(levelIndex - 1, 0), capTemplate.Levels.Count - 1);
            CapInfo info = new CapInfo();
            info.Template = capTemplate;
            info.Amount = level.Max;
            info.BeforeAmount = capTemplate.Levels[beforeIndex].Max;
            info.NextAmount = capTemplate.Levels[nextIndex].Max;
            info.MaxAmount = capTemplate.Levels[capTemplate.Levels.Count - 1].Max;
            templateInfo.Add(info);
          }
          ++levelIndex;
        }
      }
      
      return templateInfo;
    }
    
    /// <summary>
    /// Scans from the last level down and returns the first one the player qualifies for. A level
    /// with no Requires always qualifies, and null means no level is reached.
    /// </summary>
    private static Level getLevel(Player player, CapTemplate capTemplate){
      for (int ii = capTemplate.Levels.Count - 1; ii >= 0; --ii){//highest level you currently have
        if (meetsRequirements(player, capTemplate.Levels[ii])){
          return capTemplate.Levels[ii];
        }
      }
      return null;
    }
    
    /// <summary>
    /// Each requirement needs either a nonzero inventory count or the OnCapTest handler setting
    /// handled. The handled flag starts false again for each requirement, so one handled item does
    /// not excuse the rest.
    /// </summary>
    private static bool meetsRequirements(Player player, Level level){
      if (level.Requires != null){
        foreach(var anyInv in level.Requires){
          int count = player.inventoryCount(anyInv);//looks for a string match
          bool handled = false;
          if (StateDispatcher.instance.OnCapTest != null){
            StateDispatcher.instance.OnCapTest(anyInv, ref handled);
          }
          if (count == 0 && !handled){
            return false;
          }
        }
      }
      return true;
    }
    
    /// <summary>
    /// Sets capStructure to false when the template's root is one of the capped objects. It sets
    /// capStructure to true when the template's full id unlocks a level, which means it is a
    /// structure that raises the cap. In both cases the set's Icon is returned, and null is
    /// returned if no set matches.
    /// </summary>
    public static string getIcon(ObjectTemplate template, ref bool capStructure){
      string idRoot = UpgradeMatrix.getRoot(template.Id);
      foreach(var iter in Templates) {
        var capTemplate = iter.Value;
        
        if (Array.IndexOf<string>(capTemplate.Objects, idRoot) >= 0){
          capStructure = false;
          return capTemplate.Icon;
        }
        
        foreach(var level in capTemplate.Levels) {
          if (level.Requires != null &&
              Array.IndexOf<string>(level.Requires, template.Id) >= 0 ){//its a cap for this template
            //get icon
            capStructure = true;
            return capTemplate.Icon;
          }
        }
      }
      return null;
    }
    
    /// <summary>
    /// invalid is written only when a set matches, so otherwise the caller's value stays. With no
    /// level reached max is 0, so even an existing count of 0 is reported as invalid. When no set
    /// matches, an empty string is returned.
    /// </summary>
    public static string getDisplayString(Player player, ObjectTemplate template, ref bool invalid){
      string idRoot = UpgradeMatrix.getRoot(template.Id);
      foreach(var iter in Templates) {
        var capTemplate = iter.Value;
        
        if (Array.IndexOf<string>(capTemplate.Objects, idRoot) >= 0){
          var level = getLevel(player, capTemplate);
          int existing = getExisting(capTemplate);
          int max = level != null ? level.Max : 0;
          invalid = existing >= max;
          var dictionary = new Dictionary<string, string>(){
            {"existing", existing.ToString()},
            {"max", max.ToString()}
          };
          return Localizer.lookup("ui:buildMenu_cap", dictionary);
        }
      }
      return String.Empty;
    }

    /// <summary>
    /// Returns -1 when the template is in no set. Otherwise the count includes only the set entries
    /// whose id equals the set's Name.
    /// </summary>
    public static int getBuildAmount(Player player, ObjectTemplate template){
      string idRoot = UpgradeMatrix.getRoot(template.Id);
      foreach(var iter in Templates) {
        var capTemplate = iter.Value;
        
        if (Array.IndexOf<string>(capTemplate.Objects, idRoot) >= 0){
          return getExistingOnlyThis(capTemplate);
        }
      }
      return -1;
    }
    
    /// <summary>
    /// Uses the same rule as getDisplayString: a count at or above the reached level's Max, or 0
    /// when no level is reached, is invalid. Templates in no set are never invalid.
    /// </summary>
    public static bool isCapInvalid(Player player, ObjectTemplate template){
      string idRoot = UpgradeMatrix.getRoot(template.Id);
      foreach(var iter in Templates) {
        var capTemplate = iter.Value;
        
        if (Array.IndexOf<string>(capTemplate.Objects, idRoot) >= 0){
          var level = getLevel(player, capTemplate);
          int existing = getExisting(capTemplate);
          return existing >= (level != null ? level.Max : 0);
        }
      }
      return false;
    }
    
    /// <summary>
    /// Finds the first level, in config order, that has Requires and allows one more object, and
    /// returns its first requirement. Levels without Requires are skipped. For example, with Max 2,
    /// 4, 6 and 3 existing, plusOne is 4 and the Max 4 level is chosen. Only the first matching set
    /// is examined.
    /// </summary>
    public static string getRequirementForPurchase(ObjectTemplate template){
      string idRoot = UpgradeMatrix.getRoot(template.Id);
      foreach(var iter in Templates) {
        var capTemplate = iter.Value;
        
        if (Array.IndexOf<string>(capTemplate.Objects, idRoot) >= 0){
          int existing = getExisting(capTemplate);
          int plusOne = existing + 1;
          foreach(var level in capTemplate.Levels){
            if (level.Max >= plusOne){
              if (level.Requires != null){
                return level.Requires[0];
              }
            }
          }
          break;
        }
      }
      return null;
    }
    
    /// <summary>
    /// Checks the Home player. A template outside every set is always valid; inside a set, the
    /// existing count must stay below the reached level's Max.
    /// </summary>
    public static bool validForPurchase(ObjectTemplate template){
      CapTemplate capTemplate = getTemplate(template);
      if (capTemplate != null){
        var player = Player.getPlayer(UserSerialization.ELocation.Home);
        
        var level = getLevel(player, capTemplate);
        int existing = getExisting(capTemplate);
        return existing < (level != null ? level.Max : 0);
      }
      return true;
    }
    
    /// <summary>
    /// Compares the full id, not the upgrade root, against every level's Requires.
    /// </summary>
    public static bool isCapObject(ObjectTemplate objTemplate){
      foreach(var iter in Templates){
        foreach(var level in iter.Value.Levels) {
          if (level.Requires != null &&
              Array.IndexOf<string>(level.Requires, objTemplate.Id) >= 0 ){//its a cap for this template
            return true;
          }
        }
      }
      return false;
    }
    
    /// <summary>
    /// Returns the other members of the template's set, excluding its own full id, or an empty list
    /// when it is in no set.
    /// </summary>
    public static List<string> getOtherCappedTemplates(ObjectTemplate objectTemplate){
      List<string> otherCapped = new List<string>();
      CapTemplate capTemplate = getTemplate(objectTemplate);
      if (capTemplate != null){
        foreach(var t in capTemplate.Objects){
          if (t != objectTemplate.Id){
            otherCapped.Add(t);
          }
        }
      }
      return otherCapped;
    }
    
    /// <summary>
    /// The lookup uses the upgrade root, so every tier of an upgrade chain maps to the same set.
    /// </summary>
    public static CapTemplate getTemplate(ObjectTemplate objectTemplate){
      string idRoot = UpgradeMatrix.getRoot(objectTemplate.Id);
      foreach(var iter in Templates) {
        var capTemplate = iter.Value;
        
        if (Array.IndexOf<string>(capTemplate.Objects, idRoot) >= 0){
          return capTemplate;
        }
      }
      return null;
    }
    
    /// <summary>
    /// Sums the counts of every object in the set, so all members draw on one shared limit.
    /// </summary>
    private static int getExisting(CapTemplate template){
      int total = 0;
      foreach(var t in template.Objects){
        if (!ObjectTemplate.Templates.ContainsKey(t)){
          Logger.Bomb("Unknown object in capSet: " + t);
        }
        var otherTemplate = ObjectTemplate.Templates[t];
        total += countObjects(otherTemplate);
      }
      return total;
    }
    
    /// <summary>
    /// Only entries whose id equals the set's Name are counted, so a set where none match returns
    /// 0.
    /// </summary>
    private static int getExistingOnlyThis(CapTemplate template){
      int total = 0;
      foreach(var t in template.Objects){
        if (!ObjectTemplate.Templates.ContainsKey(t)){
          Logger.Bomb("Unknown object in capSet: " + t);
        }
        if (!t.Equals(template.Name)){
          continue;
        }
        var otherTemplate = ObjectTemplate.Templates[t];
        total += countObjects(otherTemplate);
      }
      return total;
    }
    
    /// <summary>
    /// A capped template reports the whole set's count; a template in no set reports only its own.
    /// </summary>
    public static int getExisting(ObjectTemplate objectTemplate){
      int existing = 0;
      
      CapTemplate capTemplate = getTemplate(objectTemplate);
      if (capTemplate != null){
        existing += getExisting(capTemplate);
      }
      else{
        existing = countObjects(objectTemplate);
      }
      
      return existing;
    }
    
    /// <summary>
    /// Returns 0 below the template's RequiredCommandRank. Otherwise it walks down from the top
    /// level and takes the first level that getMax(rank, level) rates above 0. This method expects
    /// the template to belong to a set.
    /// </summary>
    public static int getMax(int commandRank, int maxCommandShipLevel, string objectTemplateId){
      var total = 0;
      var objectTemplate = ObjectTemplate.Templates[objectTemplateId];
      if (commandRank < objectTemplate.RequiredCommandRank){
        return total;
      }
      
      CapTemplate capTemplate = getTemplate(objectTemplate);
      var levels = capTemplate.Levels.Count;
      for (int ii = levels - 1; ii >= 0; --ii){//highest level you currently have
        var level = capTemplate.Levels[ii];
        var max = getMax(commandRank, level);
        if (max > 0){
          total += max;
          break;
        }
      }
      return total;
    }
    
    /// <summary>
    /// Sums the limits of the distinct sets reached by the given ids, skipping ids whose command
    /// rank is not reached. DevOnly templates are skipped outside the staging environment.
    /// evaluatedTemplates stops two ids from the same set from adding that set's limit twice.
    /// </summary>
    public static int getMax(int commandRank, int maxCommandShipLevel, string[] objectTemplates){
      //gets total count of all potential objects in the cap
      var evaluatedTemplates = new List<CapTemplate>();
	  var isDev = net.CYTATEC.instance.getEnvironment() == net.CYTATEC.ENV_STAGING;
      var total = 0;
      foreach(var objectTemplateId in objectTemplates){
        var objectTemplate = ObjectTemplate.Templates[objectTemplateId];
        if (commandRank < objectTemplate.RequiredCommandRank){
          continue;
        }
        if (objectTemplate.DevOnly && !isDev){
          continue;
        }
        CapTemplate capTemplate = getTemplate(objectTemplate);
        var levels = capTemplate.Levels.Count;
        for (int ii = levels - 1; ii >= 0; --ii){//highest level you currently have
          var level = capTemplate.Levels[ii];
          var max = getMax(commandRank, level);
          if (max > 0){
            if (!evaluatedTemplates.Contains(capTemplate)){
              total += max;
            }
            break;
          }
        }
        evaluatedTemplates.Add(capTemplate);
      }
      
      return total;
    }
    
    /// <summary>
    /// A level with no Requires yields at least 1, so a Max of 0 becomes 1. Otherwise it yields Max
    /// as soon as any requirement's RequiredCommandRank is reached, and 0 if none is.
    /// </summary>
    private static int getMax(int commandRank, Level level){
      if (level.Requires == null){
        return Mathf.Max(1, level.Max);
      }
      foreach(var req in level.Requires){
        var reqTemplate = ObjectTemplate.Templates[req];
        if (commandRank >= reqTemplate.RequiredCommandRank){
          return level.Max;
        }
      }
      return 0;
    }
    
    /// <summary>
    /// Amount is the matching level's Max; the other fields hold the Max of the level before
    /// (clamped), the level after (clamped) and the last level.
    /// </summary>
    public class CapInfo {
      public CapTemplate Template;
      public int Amount;
      public int BeforeAmount;
      public int NextAmount;
      public int MaxAmount;
    }
    
    private static int countObjects(ObjectTemplate objectTemplate){
      var player = Player.getPlayer(UserSerialization.ELocation.Home);
      int count = 0;

      // Walls count both those placed, when a WallManager exists, and those still held in
      // inventory. Unlocks count only inventory, and every other template counts instances in the
      // scene.
      if (objectTemplate.isWall()){
        if (WallManager.Instance != null){
          count += WallManager.Instance.countWalls(objectTemplate.Id);
        }
        count += player.inventoryCount(objectTemplate.Id);
      }
      else if (objectTemplate.Unlock != null){//if it's an unlock, check available items
        count += player.inventoryCount(objectTemplate.Id);
      }
      else{//count objects in scene
        count += Engine.ObjectManager.instance.count(objectTemplate.Id, true, true, false);
      }
      
      return count;
    }
  }
}
