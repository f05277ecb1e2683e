using System.Collections.Generic;
using UnityEngine;
using Engine;
using combat;
using world;

namespace units
{
	/// <summary>
	/// Selects the player's own units (the shield goes on friendly mechs, the owner included): a
	/// touch picks the player unit in range nearest to it, and each unit is held once.
	/// </summary>
	public class NearestPlayerObjectDragSelector : MultiTargetObjectDragSelector
	{
		public NearestPlayerObjectDragSelector(int owner, Mech mech, Vector3 anchor, SpecialAbilityTemplate template)
			: base(owner, mech, anchor, template)
		{
		}

		protected override List<GameObject> candidates()
		{
			return ObjectManager.instance.CopyPlayerUnits();
		}

		public override void updateFromTouch(Vector3 screenPos, Vector3 groundPos)
		{
			ObjectManager.Store ownerStore = ObjectManager.instance.getStore(m_owner);
			if (ownerStore == null)
			{
				return;
			}
			int picked = pick(ownerStore, groundPos);
			// With nothing under the touch, the player unit in range nearest to it is taken.
			if (picked == int.MinValue)
			{
				picked = nearest(ownerStore, groundPos);
			}
			if (picked != int.MinValue && picked != m_lastPicked && canAdd(picked))
			{
				replaceTarget();
				if (m_targets.Count < m_maxTargets)
				{
					addTarget(picked, ObjectManager.instance.getStore(picked).position);
				}
			}
			m_lastPicked = picked;
		}

		private int nearest(ObjectManager.Store ownerStore, Vector3 groundPos)
		{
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
				if (store == null || !isCandidate(store) || distanceToEdge(ownerStore.position, store) > AbilityRangePlusRadius)
				{
					continue;
				}
				float distance = distanceToEdge(groundPos, store);
				if (distance < bestDistance)
				{
					bestDistance = distance;
					best = id;
				}
			}
			return best;
		}
	}
}
