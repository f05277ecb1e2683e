/*
 * Loads tutorial hint-bubble definitions from the "bubbles" config list into a static list, with
 * one BubbleTemplate per entry. Each entry's fields are filled from optional keys, and the Text
 * key is localized as it is read. The instance methods then decide at run time whether a bubble
 * may show, which player unit it points at and what zoom it uses. Those decisions read the Home
 * player, the scene's player units and the upgrade matrix. Init must run before anything reads
 * Templates, which stays null until then.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using units;

namespace settings{
  public class BubbleTemplate : SettingsReader{
    public static List<BubbleTemplate> Templates = null;
    public int Id;
    public string[] Target;
    public string[] Requires;
    public int[] TargetUsers;
    public string Text;
    public string Message;
    public string MechDamagedBy;
    public Vector3 Position;
    public Vector3 DisplayPosition;
    public Vector2 ScreenOffset;
    public int TutorialId;
    public int CommandRank;
    public int InitialTargetComplete;
    public int MinRigs;
    public float Proximity;
    public float MechHealth;
    public float Zoom;
    public float Delay;
    public float InputDelay;
    public bool UpgradeAvailable;
    public bool ObjectPlaced;
    public bool OnAbilityUsed;
    public bool CloseOnAbilityUsed;
    public bool CombatStarted;
    public bool InfluenceSpent;
    public bool NoUpgrades;
    public bool DelayWhenHidden;
    public bool AutoShow;

    /// <summary>
    /// Builds a new list on each call, so a second call replaces earlier templates rather than
    /// adding to them. The config key "Tutorial" fills TutorialId.
    /// </summary>
    public static void Init(Dictionary<string, System.Object> config){
      if (!config.ContainsKey("bubbles")){
        Logger.Crash("config does not contain bubbles data");
      }
      Templates = new List<BubbleTemplate>();
      var templates = (List<System.Object>)config["bubbles"];
      foreach(var item in templates){
        var configEntry = (Dictionary<string, System.Object>)item;
        
        var bt = new BubbleTemplate();
        bt.Id = getPossibleInt(configEntry, "Id");
        bt.Target = getPossibleStringArray(configEntry, "Target");
        bt.Requires = getPossibleStringArray(configEntry, "Requires");
        bt.Text = getPossibleString(configEntry, "Text");
        bt.Message = getPossibleString(configEntry, "Message");
        bt.MechDamagedBy = getPossibleString(configEntry, "MechDamagedBy");
        bt.Position = getPossibleVector3(configEntry, "Position");
        bt.DisplayPosition = getPossibleVector3(configEntry, "DisplayPosition");
        bt.ScreenOffset = getPossibleVector2(configEntry, "ScreenOffset");
        bt.TargetUsers = getPossibleIntArray(configEntry, "TargetUsers");
        bt.TutorialId = getPossibleInt(configEntry, "Tutorial");
        bt.CommandRank = getPossibleInt(configEntry, "CommandRank");
        bt.InitialTargetComplete = getPossibleInt(configEntry, "InitialTargetComplete");
        bt.MinRigs = getPossibleInt(configEntry, "MinRigs");
        bt.Proximity = getPossibleFloat(configEntry, "Proximity");
        bt.MechHealth = getPossibleFloat(configEntry, "MechHealth");
        bt.Zoom = getPossibleFloat(configEntry, "Zoom");
        bt.Delay = getPossibleFloat(configEntry, "Delay");
        bt.InputDelay = getPossibleFloat(configEntry, "InputDelay");
        bt.UpgradeAvailable = getPossibleBool(configEntry, "UpgradeAvailable");
        bt.ObjectPlaced = getPossibleBool(configEntry, "ObjectPlaced");
        bt.OnAbilityUsed = getPossibleBool(configEntry, "OnAbilityUsed");
        bt.CloseOnAbilityUsed = getPossibleBool(configEntry, "CloseOnAbilityUsed");
        bt.CombatStarted = getPossibleBool(configEntry, "CombatStarted");
        bt.InfluenceSpent = getPossibleBool(configEntry, "InfluenceSpent");
        bt.NoUpgrades = getPossibleBool(configEntry, "NoUpgrades");
        bt.DelayWhenHidden = getPossibleBool(configEntry, "DelayWhenHidden");
        bt.AutoShow = getPossibleBool(configEntry, "AutoShow");
        
        // Only Text is passed through the localizer at load time; Message and MechDamagedBy keep
        // their raw config strings.
        if (bt.Text != null){
          bt.Text = Localizer.lookup(bt.Text, null);
        }
        
        Templates.Add(bt);
      }
    }
    
    /// <summary>
    /// Returns true when the given id appears in TargetUsers, and false when TargetUsers was not
    /// configured.
    /// </summary>
    public bool targetMatch(int id){
      if (TargetUsers != null){
        return Array.IndexOf<int>(TargetUsers, id) >= 0;
      }
      return false;
    }
    
    /// <summary>
    /// Matches the id exactly against Target, and returns false when Target was not configured.
    /// </summary>
    public bool templateMatch(string id){
      if (Target != null){
        return Array.IndexOf<string>(Target, id) >= 0;
      }
      return false;
    }

    public float getZoom(){
      // If this object has its zoom level not equal to 0, and we're in a wide screen
      // resolution, adjust the zoom level up by the appropriate scale factor
      if (Zoom != 0 && ClientSettings.isWideScreen()){
        return Zoom * ClientSettings.WidescreenHintZoomPercent;
      }
      return Zoom;
    }
    
    /// <summary>
    /// Each gate is off when its value is 0. For example, with CommandRank 3 and a Home player at
    /// rank 2 the method returns false. InitialTargetComplete also requires the tutorial index of
    /// the player's initial targets to have reached that value.
    /// </summary>
    public bool shouldActivate(){
      world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
      if (CommandRank != 0 && player.CommandRank < CommandRank){
        return false;
      }
      if (InitialTargetComplete != 0){
        int index = Tutorial.currentIndex(player.InitialTargets);
        if (index < InitialTargetComplete){
          return false;
        }
      }
      return true;
    }
    
    //return first target with existing units
    public GameObject getTarget(bool allowAll){
      // Units are matched by the root of their upgrade chain, so any upgraded tier of a target
      // type counts. When UpgradeAvailable is set, allowAll is ignored and only a unit whose next
      // tier the Home player can buy right now is returned.
      if(UpgradeAvailable){
        // Retrieve first target with upgrade
        world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
        foreach (GameObject unit in Engine.ObjectManager.instance.PlayerUnits){//check units
          if (unit == null){
            Logger.Crash("null object in PlayerUnits");
            continue;
          }
          var storedDataModule = unit.GetComponent<StoredDataModule>();
          var root = UpgradeMatrix.getRoot(storedDataModule.Template);
          
          if (Array.IndexOf(Target, root) >= 0){
            var nextId = UpgradeMatrix.getNext(storedDataModule.Template);
            // A next id equal to the current template marks the end of the upgrade chain, so there
            // is nothing to offer.
            if (nextId != null && nextId != storedDataModule.Template){
              var nextTemplate = settings.ObjectTemplate.Templates[nextId];
              if (player.canUpgrade(nextTemplate) == world.Player.EBuyResult.Success){
                return unit;
              }
            }
          }
        }
        
      }else if (allowAll && Target != null){
        // Without an upgrade condition, the first unit in PlayerUnits whose root is listed in
        // Target is returned.
        foreach (GameObject unit in Engine.ObjectManager.instance.PlayerUnits){//check units
          var storedDataModule = unit.GetComponent<StoredDataModule>();
          var root = UpgradeMatrix.getRoot(storedDataModule.Template);
          
          if (Array.IndexOf<string>(Target, root) >= 0){
            return unit;
          }
        }
      }
      
      return null;
    }
  }
}
