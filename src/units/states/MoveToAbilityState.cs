using Engine;
using UnityEngine;

namespace units.states {
  /// <summary>
  /// Moves the unit towards the point where its special ability is to be used, and stops as
  /// soon as that point is within the ability's range (measured from the unit's edge), so the
  /// ability can be cast from there; success also when the point itself is reached.
  /// </summary>
  public class MoveToAbilityState : MoveOnPathState {
    private float m_abilityRange;

    public MoveToAbilityState( string success, string failure, GameObject owner )
      : base( success, failure, owner ) {
    }

    public override State.EResult enter( object data ) {
      m_abilityRange = 0f;
      ObjectManager.Store store = ObjectManager.instance.getStore( Owner.GetInstanceID() );
      if ( store != null && store.unitAi.SpecialAbilityTemplate != null
           && SpecialAbilityTemplate.Templates.ContainsKey( store.unitAi.SpecialAbilityTemplate ) ) {
        m_abilityRange = SpecialAbilityTemplate.Templates[store.unitAi.SpecialAbilityTemplate].MaxRange + store.radius;
        if ( inRange( store ) ) {
          return EResult.ESuccess;
        }
      }
      return base.enter( data );
    }

    public override State.EResult update( float time ) {
      ObjectManager.Store store = ObjectManager.instance.getStore( Owner.GetInstanceID() );
      if ( store != null && inRange( store ) ) {
        return EResult.ESuccess;
      }
      return base.update( time );
    }

    private bool inRange( ObjectManager.Store store ) {
      Vector3 delta = store.unitAi.Destination - store.position;
      delta.y = 0f;
      return m_abilityRange > 0f && delta.magnitude <= m_abilityRange;
    }
  }
}
