using System;
using settings;

/// <summary>
/// AI of a wall on the opponent's base. A wall does nothing but stand in the way: it is
/// registered as an enemy unit so it can be hit and destroyed, is static for the object
/// manager, and never keeps the opponent from being defeated.
/// </summary>
public class EnemyWallAI : UnitAI {
  private UnitTemplate m_template;
  private bool m_registered;

  public EnemyWallAI() {
  }

  protected override void Start() {
    base.Start();
    Engine.ObjectManager.instance.registerEnemyUnit(gameObject);
    m_registered = true;
  }

  protected override void OnDestroy() {
    if (m_registered) {
      Engine.ObjectManager.instance.unregisterEnemyUnit(gameObject);
      m_registered = false;
    }
    base.OnDestroy();
  }

  public override void SetTemplateData(String templateName, ObjectTemplate template) {
    base.SetTemplateData(templateName, template);
    m_template = new UnitTemplate();
    m_template.Id = templateName;
    m_template.Name = template.Name;
    m_template.Template = template.Template;
    m_template.DeathFX = template.DeathFX;
    m_template.DeathSFX = template.DeathSFX;
  }

  public override UnitTemplate Template {
    get { return m_template; }
    set { m_template = value; }
  }

  /// <summary>
  /// The wall is shot down: the cell that WallManager took for it is free to walk through, and
  /// WallManager marks it destroyed (the invasion's walls destroyed), its sensor left out of the
  /// fight with the destroyed wall's mesh.
  /// </summary>
  public override void Killed() {
    UnityEngine.Vector3 pos = transform.position;
    world.WorldGrid.instance.Unregister(gameObject.GetInstanceID(), (int)pos.x, (int)pos.z, 1, ObjectTemplate.Templates[m_template.Id].PathType);
    string wallId = null;
    world.WallManager.Instance.wallExists((int)pos.x, (int)pos.z, ref wallId);
    world.WallManager.Instance.destroyWall((int)pos.x, (int)pos.z, wallId, true, true);
    Engine.ObjectManager.instance.addToDestroy(gameObject);
    Destroy(GetComponent<BodyModule>());
    Destroy(this);
  }

  public override bool preventsDefeat() {
    return false;
  }
}
