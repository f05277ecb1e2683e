/*
 * Declares a callback interface that reports a kill at a Vector3 position together with an integer
 * xp value.
 */
using UnityEngine;

namespace combat
{
	public interface IAbilityKill
	{
		void kill(Vector3 position, int xp);
	}
}
