/*
 * Acts as an Idle layer whose touch-down layer is DeployFirstGroundDown, which starts the
 * deployment input chain.
 */
using Engine;
using UnityEngine;

namespace combat
{
	public class DeployIdle : Idle
	{
		public DeployIdle()
		{
		}
		
		
		protected override Layer DownLayer (Vector3 pos)
		{
			return new DeployFirstGroundDown(pos);
		}
		
	}
}
