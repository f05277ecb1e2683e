using System;
using UnityEngine;
using settings;

/// <summary>
/// AI of a structure on the opponent's base in combat. It registers the structure as an enemy
/// structure, gives it a unit template made from its object template (id, name, line of sight),
/// and keeps its weapon's range and fire rate in step with the structure modifiers (support
/// structures nearby) whenever they change. Structures without a weapon only stand and can be
/// destroyed; TurretAI adds the aiming.
/// </summary>
public class EnemyStructureAI : UnitAI {
  private ObjectTemplate m_objectTemplate;
  private UnitTemplate m_template;
  private bool m_registered;

  public EnemyStructureAI() {
  }

  protected override void Start() {
    base.Start();
    Engine.ObjectManager.instance.registerEnemyStructure(gameObject, true);
    m_registered = true;
    onStructureModifier();
  }

  protected override void OnDestroy() {
    // A destroyed structure stays in the structure list, so the average structure position the
    // camera uses does not jump during the battle.
    if (m_registered) {
      Engine.ObjectManager.instance.unregisterEnemyStructure(gameObject, false);
      m_registered = false;
    }
    base.OnDestroy();
  }

  public override void SetTemplateData(String templateName, ObjectTemplate template) {
    base.SetTemplateData(templateName, template);
    m_objectTemplate = template;

    // Store lookups (invulnerable, damage modifiers) read the id back from this template, so
    // it carries the object template's id.
    m_template = new UnitTemplate();
    m_template.Id = templateName;
    m_template.Name = template.Name;
    m_template.Template = template.Template;
    m_template.NeedsLOS = template.NeedsLOS;
    m_template.DeathFX = template.DeathFX;
    m_template.DeathSFX = template.DeathSFX;
    m_template.DevOnly = template.DevOnly;
    m_template.XP = template.XP;
  }

  /// <summary>
  /// The structure falls: the fight's result counts it before it goes.
  /// </summary>
  public override void Killed() {
    combat.CombatResult.structureDestroyed(m_objectTemplate, Engine.ObjectManager.instance.getGameId(gameObject.GetInstanceID()));
    base.Killed();
  }

  public override UnitTemplate Template {
    get { return m_template; }
    set { m_template = value; }
  }

  /// <summary>
  /// Raised when a structure modifier source changes; the weapon takes the range addition and
  /// the fire-rate bonus of the sources in reach of this structure.
  /// </summary>
  protected void onStructureModifier() {
    if (Weapon != null && m_objectTemplate != null) {
      Vector3 pos = gameObject.transform.position;
      Weapon.AdditionalRange = StructureModifiers.rangeAddition(m_objectTemplate, pos);
      Weapon.WeaponSpeed = StructureModifiers.weaponSpeedBonus(m_objectTemplate, pos);
    }
  }
}
