/*
 * Reads the "projectiles" config map into a static dictionary of projectile templates keyed by
 * config name, holding the template name and the width, length and speed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using utils;

namespace settings {
  public class ProjectileTemplate : SettingsReader {
    /// <summary>
    /// Created once when the type loads; Init adds or overwrites entries by key and never clears,
    /// so a second Init keeps projectiles that are missing from the new config.
    /// </summary>
    public static Dictionary<string, ProjectileTemplate> Templates = new Dictionary<string, ProjectileTemplate>(32);

    public string Template;
    public Color Color;
    public float Width;
    public float Length;
    public float Speed;

    public static void Init(Dictionary<string, object> config) {
      if (!config.ContainsKey("projectiles")) {
        throw new Exception("config does not contain projectiles data");
      }
      Dictionary<string, object> projectiles = (Dictionary<string, object>)config["projectiles"];
      foreach (var kvp in projectiles) {
        Dictionary<string, object> projectileObj = (Dictionary<string, object>)kvp.Value;
        ProjectileTemplate template = new ProjectileTemplate();
        template.Template = getPossibleString(projectileObj, "Template");
        template.Width = getPossibleFloat(projectileObj, "Width");
        template.Length = getPossibleFloat(projectileObj, "Length");
        template.Speed = getPossibleFloat(projectileObj, "Speed");
        Templates[kvp.Key] = template;
      }
    }
  }
}
