using System.Collections.Generic;
using UnityEngine;
using Engine;

/// <summary>
/// The timer of a fight. Its cheat ends the fight at once as a win: every enemy unit and
/// structure takes damage beyond its health, so the battle finds the enemy defeated.
/// </summary>
public static class CombatTimer
{
	public static void cheatWin()
	{
		// A copy: the units killed leave the list.
		List<GameObject> enemies = new List<GameObject>(ObjectManager.instance.EnemyUnits);
		foreach (GameObject enemy in enemies)
		{
			if (enemy != null)
			{
				enemy.SendMessage(BodyModule.DAMAGE, new BodyModule.DamageInfo(float.MaxValue, 0, 0f), SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
