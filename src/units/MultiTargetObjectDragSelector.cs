using UnityEngine;
using combat;
using world;

namespace units
{
	/// <summary>
	/// Selects several different targets, in the order they are touched (the dash visits them in
	/// that order); an object already held is not added again.
	/// </summary>
	public class MultiTargetObjectDragSelector : ObjectDragSelector
	{
		public MultiTargetObjectDragSelector(int owner, Mech mech, Vector3 anchor, SpecialAbilityTemplate template)
			: base(owner, mech, anchor, template)
		{
		}

		protected override bool canAdd(int id)
		{
			foreach (AbilityTarget target in m_targets)
			{
				if (target.objId == id)
				{
					return false;
				}
			}
			return true;
		}
	}
}
