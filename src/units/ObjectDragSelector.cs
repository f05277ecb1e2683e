using System.Collections.Generic;
using UnityEngine;
using Engine;
using combat;
using world;

namespace units
{
	/// <summary>
	/// Selects targets by touching them: each time the touch moves onto a target in range, that
	/// target is added, so dragging back over one adds it again (each marker on it grows the
	/// marker, see AbilityTarget.getScale). At most the ability's MaxTargets are held.
	/// </summary>
	public class ObjectDragSelector : DragSelector
	{
		/// <summary>
		/// A touch this close to a target's edge picks it when the template gives no PickRadius.
		/// </summary>
		private const float DEFAULT_PICK_RADIUS = 1.0f;

		/// <summary>
		/// The object under the touch at the last update, int.MinValue for none.
		/// </summary>
		protected int m_lastPicked = int.MinValue;

		public ObjectDragSelector(int owner, Mech mech, Vector3 anchor, SpecialAbilityTemplate template)
			: base(owner, mech, anchor, template)
		{
		}

		public override void updateFromTouch(Vector3 screenPos, Vector3 groundPos)
		{
			base.updateFromTouch(screenPos, groundPos);
			ObjectManager.Store ownerStore = ObjectManager.instance.getStore(m_owner);
			if (ownerStore == null)
			{
				return;
			}
			int picked = pick(ownerStore, groundPos);
			if (picked != int.MinValue && picked != m_lastPicked && canAdd(picked))
			{
				if (m_targets.Count >= m_maxTargets)
				{
					replaceTarget();
				}
				if (m_targets.Count < m_maxTargets)
				{
					addTarget(picked, ObjectManager.instance.getStore(picked).position);
				}
			}
			m_lastPicked = picked;
		}

		/// <summary>
		/// The id of the candidate in range nearest to the touch, within the pick radius of its
		/// edge, or int.MinValue.
		/// </summary>
		protected int pick(ObjectManager.Store ownerStore, Vector3 groundPos)
		{
			float pickRadius = m_template.PickRadius > 0f ? m_template.PickRadius : DEFAULT_PICK_RADIUS;
			int best = int.MinValue;
			float bestDistance = float.MaxValue;
			foreach (GameObject obj in candidates())
			{
				if (obj == null)
				{
					continue;
				}
				int id = obj.GetInstanceID();
				ObjectManager.Store store = ObjectManager.instance.getStore(id);
				if (store == null || !isCandidate(store))
				{
					continue;
				}
				if (distanceToEdge(ownerStore.position, store) > AbilityRangePlusRadius)
				{
					continue;
				}
				float distance = distanceToEdge(groundPos, store);
				if (distance <= pickRadius && distance < bestDistance)
				{
					bestDistance = distance;
					best = id;
				}
			}
			return best;
		}

		/// <summary>
		/// Whether the picked object may be added to the targets held.
		/// </summary>
		protected virtual bool canAdd(int id)
		{
			return true;
		}

		/// <summary>
		/// Called when a new pick finds the list full; a selector that keeps a single target drops
		/// the old one here so the new pick replaces it.
		/// </summary>
		protected virtual void replaceTarget()
		{
			if (m_maxTargets == 1 && m_targets.Count == 1)
			{
				m_targets[0].dispose();
				m_targets.RemoveAt(0);
			}
		}
	}
}
