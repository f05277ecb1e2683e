/*
 * Acts as a GroundStart that keeps deployment mode: panning leads to DeployGroundPan, and a return
 * to idle leads to DeployIdle.
 */
using Engine;
using world;
using UnityEngine;

namespace combat
{
	public class DeployGroundStart : GroundStart
	{
		public DeployGroundStart(Vector3 pos) : base (pos)
		{
		}
		
		protected override Layer GroundPanLayer (Vector3 anchor, Vector3 pos)
		{
			return new DeployGroundPan(anchor, pos);
		}
		
		protected override Layer CombatIdle ()
		{
			return new DeployIdle();
		}
	}
}
