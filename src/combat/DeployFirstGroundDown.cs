/*
 * Acts as the deployment version of FirstGroundDown: a ground drag continues into
 * DeployGroundStart, and a click raises OnPlayerStart at that position.
 */
using Engine;
using UnityEngine;
using utils;

namespace combat
{
	public class DeployFirstGroundDown : FirstGroundDown
	{
		public DeployFirstGroundDown(Vector3 pos) : base (pos)
		{
		}
		
		protected override Layer GroundStartLayer (Vector3 pos)
		{
			return new DeployGroundStart(pos);
		}
		
		protected override void click (Vector3 pos)
		{
			CombatDispatcher.instance.OnPlayerStart(pos);
		}
	}
}
