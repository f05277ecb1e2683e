/*
 * Body module that, once defenses fall, resets base health from the tutorial target (50 without
 * one) while keeping its health fraction.
 */
using settings;

namespace units
{
	public class AwayTutorialBodyModule : BodyModule
	{
		public AwayTutorialBodyModule ()
		{
		}

		override protected void Start() {
			base.Start ();
			combat.CombatDispatcher.instance.OnDefensesDestroyed += onDefensesDestroyed;
		}

		override protected void OnDestroy() {
			combat.CombatDispatcher.instance.OnDefensesDestroyed -= onDefensesDestroyed;
			base.OnDestroy ();
		}

		private void onDefensesDestroyed() {
			// Unsubscribing here makes the reset run only once.
			combat.CombatDispatcher.instance.OnDefensesDestroyed -= onDefensesDestroyed;
			// p is the remaining fraction, e.g. damage 30 of 100 gives 0.7, so with h 50
			// SyncDamage becomes 15.
			var p = 1.0f - Damage/BaseHealth;
			var target = Tutorial.getInitialTargetFromTargetUserId();
			var h = target == null ? 50 : target.DefensesDestroyedHealth;
			setBaseHealth( h );
			updateMaxHealth();
			if (p > 0.0f && p < 1.0f)
				SyncDamage = (1.0f - p) * h;
		}

	}
}
