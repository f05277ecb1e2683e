/*
 * Manages the ground decal marking an artillery unit's target, driven by dispatcher string events
 * that carry this marker's id. Enabling moves the AI position to its target's stored position and
 * queues creation of the decal plus a fire effect, and the decal object arrives later through
 * onMarkerCreated. Once released, the decal is no longer destroyed by disable or parent death.
 * Projectile events fade the decal and then drop the reference. dispose must be called to
 * unsubscribe from the dispatcher.
 */
using Engine;
using UnityEngine;
using units.states;

namespace units
{
	public class ArtilleryMarker
	{
		public const string ENABLE_MARKER = "artilleryEnableMarker";
		public const string DISABLE_MARKER = "artilleryDisableMarker";
		public const string RELEASE_MARKER = "artilleryReleaseMarker";

		private GameObject m_marker;
		private UnitAI m_ai;
		private int m_id;

		/// <summary>
		/// Set by release or parentDisabled; while true, disable and parentKilled leave the decal
		/// alone.
		/// </summary>
		private bool m_markerReleased;

		public ArtilleryMarker (UnitAI ai, int id)
		{
			m_ai = ai;
			m_id = id;
			StateDispatcher.instance.OnStateEvent += onStateEvent;
		}

		public void dispose() {
			StateDispatcher.instance.OnStateEvent -= onStateEvent;
			disposeMarker ();
			m_ai = null;
		}

		public void parentKilled() {
			if (!m_markerReleased)
				disposeMarker ();
		}

		public void parentDisabled() {
			CombatInstance.EventQueue.addEvent (new combat.DestroyObject( m_marker ));
			m_marker = null;
			m_markerReleased = true;
		}

		private void disposeMarker() {
			if (m_marker != null) {
				MonoBehaviour.Destroy(m_marker);
				m_marker = null;
			}
		}

		private void onStateEvent(int id, string data) {
			if (id == m_id) {
				if (data == ENABLE_MARKER) {
					m_markerReleased = false;
					
					// If the target has no store entry, neither the decal nor the fire effect is
					// queued.
					var store = ObjectManager.instance.getStore( m_ai.Target );
					if (store != null) {
						m_ai.Position = store.position;
						CombatInstance.EventQueue.addEvent (new combat.CreateObject ("UI/3D/ArtilleryTargetDecal",onMarkerCreated,
							m_ai.Position + Vector3.up * 0.01f, Quaternion.identity) );
						
						CombatInstance.EventQueue.addEvent (new combat.CreateFireFX(id));
					}
				}
				else if (data == DISABLE_MARKER) {
					if (!m_markerReleased) {
						CombatInstance.EventQueue.addEvent (new combat.DestroyObject( m_marker ));
						m_marker = null;
					}
				}
				else if (data == RELEASE_MARKER) {
					m_markerReleased = true;
				}
				else if (data == "artilleryProjectileHit") {
					if (m_marker != null) {
						var decal = m_marker.GetComponent<ArtilleryTargetDecal>();
						decal.StartFade ();
					}
				}
				else if (data == "artilleryProjectileComplete") {
					m_marker = null;
				}
			}
		}

		private void onMarkerCreated(GameObject obj) {
			m_marker = obj;
			// Multiplies the decal's scale by the weapon radius, so a radius of 3 makes a
			// unit-sized decal three times wider.
			m_marker.transform.localScale *= m_ai.Weapon.Template.Radius;
		}

	}
}
