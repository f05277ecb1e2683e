using Engine;
using UnityEngine;
using world.tutorial;

namespace combat
{
	/// <summary>
	/// The deploy layer of the first fight: the camera does not pan, and a press deploys there at
	/// once. The tutorial is told of the deploy (TutorialManager.OnDeploy).
	/// </summary>
	public class TutorialDeployIdle : Idle
	{
		public TutorialDeployIdle()
		{
		}

		protected override Layer DownLayer(Vector3 pos)
		{
			CombatDispatcher.instance.OnPlayerStart(pos);
			if (TutorialManager.OnDeploy != null)
			{
				TutorialManager.OnDeploy(pos);
			}
			return null;
		}
	}
}
