using System.Collections.Generic;
using UnityEngine;
using Engine;

namespace combat
{
	/// <summary>
	/// Targeting and movement helpers shared by the combat units.
	/// </summary>
	public class CombatUtils
	{
		/// <summary>
		/// Answer of UnitAI.validateTarget: Acceptable is a shot that the line of sight blocks but a
		/// zone link lets through; a unit takes it only when no target is a Success.
		/// </summary>
		public enum ValidateResult
		{
			Failure,
			Acceptable,
			Success
		}

		/// <summary>
		/// NewTarget checks a candidate for a new target; Current checks the target a unit holds.
		/// </summary>
		public enum ValidateType
		{
			NewTarget,
			Current
		}

		/// <summary>
		/// The nearest of the units that the owner can engage (from its weapon's MinRange to its acquire
		/// range, as UnitAI.GetRange measures them), preferring a clear shot to an acceptable one;
		/// int.MinValue when there is none (or the owner is gone).
		/// </summary>
		public static int getTarget(int ownerId, List<GameObject> units)
		{
			ObjectManager.Store ownerStore = ObjectManager.instance.getStore(ownerId);
			if (ownerStore == null || ownerStore.unitAi == null)
			{
				return int.MinValue;
			}

			bool different = false;
			Vector3 p0 = ownerStore.unitAi.TargetAquirePosition(ownerStore, ref different);
			float range = ownerStore.unitAi.TargetAquireRange;

			int best = int.MinValue;
			float bestDist = float.MaxValue;
			bool bestClear = false;
			foreach (GameObject unit in units)
			{
				if (unit == null)
				{
					continue;
				}
				int id = unit.GetInstanceID();
				if (id == ownerId || ObjectManager.instance.destroyed(id))
				{
					continue;
				}
				ObjectManager.Store targetStore = ObjectManager.instance.getStore(id);
				if (targetStore == null || targetStore.unitAi == null)
				{
					continue;
				}

				Vector3 diff = targetStore.position - p0;
				diff.y = 0f;
				float dist = Mathf.Max(0f, diff.magnitude - ownerStore.radius - targetStore.radius);
				if (dist > range || dist < ownerStore.unitAi.Weapon.Template.MinRange)
				{
					continue;
				}

				ValidateResult result = ownerStore.unitAi.validateTarget(p0, id, ownerStore, targetStore, ValidateType.NewTarget);
				if (result == ValidateResult.Failure)
				{
					continue;
				}
				bool clear = result == ValidateResult.Success;
				if ((clear && !bestClear) || (clear == bestClear && dist < bestDist))
				{
					best = id;
					bestDist = dist;
					bestClear = clear;
				}
			}
			return best;
		}

		/// <summary>
		/// The impulse that takes the unit from where it stands to pos on the ground plane.
		/// </summary>
		public static Vector3 getForce(ObjectManager.Store store, Vector3 pos)
		{
			Vector3 force = pos - store.position;
			force.y = 0f;
			return force;
		}

		/// <summary>
		/// The facing a unit keeps while it is pushed: its present rotation.
		/// </summary>
		public static Quaternion getFacing(ObjectManager.Store store)
		{
			return store.rotation;
		}
	}
}
