/*
 * Loads store bundle definitions from the "bundles" config list into a static list and lets
 * callers look a bundle up by its Id. Each entry holds its contents, its display text and its rig
 * placement, and every field is read from an optional key. Init must run before getTemplate,
 * because Templates is null until then.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;

namespace settings{
  public class BundleTemplate : SettingsReader {

    public const string NEXT_HANGAR_SLOT = "NextHangarSlot";
    public static List<BundleTemplate> Templates = null;

    public string[] Items;
    public string[] Weapons;
    public string[] Alliances;
    public Vector3[] RigPositions;
    public Vector3[] RigRotations;

    public Vector3 QuadPos;
    public string Id;
    public string ProductId;
    public string Title;
    public string Name;
    public string Desc;
    public string QueryBody;
    public string QueryHeader;
    public string Header;
    public string Button;
    public string Prefab;
    public float RigScale;
    public int QuadLUT;
    
    public bool AddRigUpgrades;
    public bool AddComponentUpgrades;
    public bool BlackMarketFit;
    public bool LargeCharacter;

    public static void Init(Dictionary<string, System.Object> config) { 
      if (!config.ContainsKey("bundles")){
        Logger.Bomb("config does not contain bundles data"); 
      }
      // Each call replaces the list; 32 is only the starting capacity and the list grows as
      // needed.
      Templates = new List<BundleTemplate>(32);
      
      var templates = (List<System.Object>)config["bundles"];
      foreach(var item in templates){
        var configEntry = (Dictionary<string, System.Object>)item;
        
        var bt = new BundleTemplate();
        bt.Items = getPossibleStringArray(configEntry, "Items");
        bt.Weapons = getPossibleStringArray(configEntry, "Weapons");
        bt.Alliances = getPossibleStringArray(configEntry, "Alliances");
        bt.RigPositions = getPossibleVector3Array(configEntry, "RigPositions");
        bt.RigRotations = getPossibleVector3Array(configEntry, "RigRotations");
        bt.QuadPos = getPossibleVector3(configEntry, "QuadPos");
        bt.Id = getPossibleString(configEntry, "Id");
        bt.ProductId = getPossibleString(configEntry, "ProductId");
        bt.Title = getPossibleString(configEntry, "Title");
        // Name goes through the locale reader, while Title, Desc, the query texts, Header and
        // Button are stored as raw config strings.
        bt.Name = getPossibleLocale(configEntry, "Name");
        bt.Desc = getPossibleString(configEntry, "Desc");
        bt.QueryBody = getPossibleString(configEntry, "QueryBody");
        bt.QueryHeader = getPossibleString(configEntry, "QueryHeader");
        bt.Header = getPossibleString(configEntry, "Header");
        bt.Button = getPossibleString(configEntry, "Button");
        bt.QuadLUT = getPossibleInt(configEntry, "QuadLUT");
        bt.Prefab = getPossibleString(configEntry, "Prefab");
        bt.RigScale = getPossibleFloat(configEntry, "RigScale");
        bt.AddRigUpgrades = getPossibleBool(configEntry, "AddRigUpgrades");
        bt.AddComponentUpgrades = getPossibleBool(configEntry, "AddComponentUpgrades");
        bt.BlackMarketFit = getPossibleBool(configEntry, "BlackMarketFit");
        bt.LargeCharacter = getPossibleBool(configEntry, "LargeCharacter");
        Templates.Add(bt);
      }
    }
    
    /// <summary>
    /// Linear search in config order, so when two bundles share an Id the first one wins. A null
    /// id, or an id with no match, returns null.
    /// </summary>
    public static BundleTemplate getTemplate(string bundleid){
      if (bundleid != null){
        foreach (var template in Templates){
          if (template.Id == bundleid){
            return template;
          }
        }
      }
      return null;
    }

  }
}
