/*
 * Acts as a GroundPan whose return-to-idle layer is DeployIdle, so panning stays within deployment
 * input.
 */
using Engine;
using world;
using UnityEngine;

namespace combat
{
	public class DeployGroundPan : GroundPan
	{
		public DeployGroundPan(Vector3 anchor, Vector3 pos) : base (anchor, pos)
		{
		}
		
		protected override Layer CombatIdle ()
		{
			return new DeployIdle();
		}
	}
}
