/*
 * Runs the battle phase: init raises OnCombatStart, and each update ends the battle when either
 * side is defeated, passing the enemy-defeated flag as the win, and otherwise advances the battle.
 * The enemy check runs only once every half second of total time, and when enemies remain it polls
 * the defense-structure tutorial hook.
 */
using UnityEngine;

using Engine;
using world;

using units;

namespace combat.phase {
	
	public class Battle : Phase
	{
		private float m_defeatedCheckTimeout = 0.5f;
		
		public Battle() {}
		
		public override void init() {
			base.init();
			
			if (CombatDispatcher.instance.OnCombatStart != null)
				CombatDispatcher.instance.OnCombatStart();
		}
		
		public override void update( float time, CombatInstance instance )
		{
			base.update(time, instance);
			
			// some checks become costly when dealing with large numbers of objects,
			// don't check them every update
			bool playerDefeated = ObjectManager.instance.playerDefeated();
			bool enemyDefeated = checkEnemyDefeated(time);
			
			if ( playerDefeated || enemyDefeated )
			{
				instance.battleComplete(enemyDefeated);
			}
			else
			{
				instance.updateBattle(time);
			}
		}
		
		private bool checkEnemyDefeated(float time)
		{
			bool defeated = false;
			m_defeatedCheckTimeout -= time;
			
			if (m_defeatedCheckTimeout <= 0)
			{
				defeated = ObjectManager.instance.enemyDefeated();
				
				// get another wait time
				m_defeatedCheckTimeout = 0.5f;
				
				if (!defeated)
				{
					updateTutorial();
				}
			}
			
			return defeated;
		}
		
		private void updateTutorial()
		{
			if (CombatDispatcher.instance.OnDefenseStructure != null
			    && CombatDispatcher.instance.OnDefensesDestroyed != null)
			{
				float countdownTimer = 0;
				CombatDispatcher.instance.OnDefenseStructure(0, ref countdownTimer);
				
				// The handler writes the countdown through ref; if it is left at 0, the defenses
				// count as destroyed and OnDefensesDestroyed fires.
				if (countdownTimer == 0)
				{
					CombatDispatcher.instance.OnDefensesDestroyed();
				}
			}
		}
	}
}
