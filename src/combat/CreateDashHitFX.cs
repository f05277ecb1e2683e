using UnityEngine;
using Engine;

namespace combat
{
	/// <summary>
	/// The hit effect of a dash on its target, at the target's body, facing back to the dasher.
	/// </summary>
	public class CreateDashHitFX : CombatEvent
	{
		private const string DASH_HIT_FX = "fx:prefabs/hitfx/DashHitFX";

		private int m_target;
		private int m_lutIndex;

		public CreateDashHitFX(int owner, int target, int lutIndex) : base(owner)
		{
			m_target = target;
			m_lutIndex = lutIndex;
		}

		public override void execute()
		{
			ObjectManager.Store target = ObjectManager.instance.getStore(m_target);
			if (target == null)
			{
				return;
			}
			Vector3 position = target.position + target.unitAi.BoundsCenter;
			Quaternion rotation = Quaternion.identity;
			ObjectManager.Store owner = ObjectManager.instance.getStore(m_owner);
			if (owner != null)
			{
				Vector3 back = owner.position - target.position;
				back.y = 0f;
				if (back.sqrMagnitude > 0f)
				{
					rotation = Quaternion.LookRotation(back);
				}
			}
			new CreateFXLUT(DASH_HIT_FX, position, rotation, m_lutIndex).execute();
		}
	}
}
