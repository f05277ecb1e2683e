using UnityEngine;
using UI.RewardScreen;
using units;

namespace combat
{
	/// <summary>
	/// Hub of combat events; handlers subscribe to the public delegates and the combat phases raise them.
	/// </summary>
	public class CombatDispatcher
	{
		public static CombatDispatcher instance = new CombatDispatcher();

		public delegate void onEvent();
		// data: the unit's object or id, a position, a power template, UnitKilledData.
		public delegate void onDataEvent(object data);
		// id: the unit (or owner) the event is about; each handler acts only on its own id.
		public delegate void onIdEvent(int id, object data);
		public delegate void onStringEvent(string id, object data);
		public delegate void onPositionEvent(int id, Vector3 pos);
		// The handlers may raise or lower the value passed in (a countdown, a radius, a share).
		public delegate void onValueEvent(int id, ref float value);
		public delegate void onDamageEvent(int id, BodyModule.DamageInfo damageInfo);
		public delegate void onEndEvent(bool playerQuit, bool timerExpired);
		public delegate void onDamageLogEvent(string sourceName, float amount);
		public delegate void onTimeEvent(float time);
		public delegate void OnInvokeReward(RewardInfo info);

		public onEvent OnCombatStart;
		public onEvent OnCombatComplete;

		// The loadout is done and the battle starts (the mech bay's fight button, a replay).
		public onEvent OnStart;
		// The live battle ended, by the player quitting, the timer or a side's defeat.
		public onEndEvent OnEnd;
		// The first drop: the position where the player started.
		public onDataEvent OnPlayerStart;
		public onDataEvent OnCameraMoved;

		// The player's units: added (the object), removed (the id), selected and deselected.
		public onDataEvent OnCharacterAdded;
		public onDataEvent OnCharacterRemoved;
		public onDataEvent OnCharacterSelected;
		public onDataEvent OnCharacterDeselected;
		// A tap picked a unit (its id), or a reinforcement to drop (-1: none).
		public onDataEvent OnCharacterSelect;
		public onDataEvent OnCharacterReinforcement;
		public onEvent OnAllCharacterSelected;
		// A unit died; the data is an UnitKilledData, handled by one listener only.
		public onDataEvent OnUnitKilled;

		// Orders to a unit: stop, move, move within reach of its ability.
		public onIdEvent OnIdle;
		public onPositionEvent OnMove;
		public onPositionEvent OnMoveToAbility;

		// A unit's special ability: toggled on its button, started (the handler fills the
		// SpecialAbilityData), targeting begun, executed, hit and done.
		public onIdEvent OnAbilityToggled;
		public onIdEvent OnAbilityTriggered;
		public onIdEvent OnSpecialAbilityStart;
		public onIdEvent OnSpecialAbilityBegin;
		public onIdEvent OnSpecialAbilityExecute;
		public onIdEvent OnSpecialAbilityComplete;
		public onEvent OnSpecialAbilityHit;
		public onTimeEvent OnAbilityTargetingTimeout;
		public onIdEvent OnReplayBlinkReturn;

		// Support powers: toggled (the template, or null when taken down) and fired.
		public onDataEvent OnPowerToggled;
		public onStringEvent OnPowerTriggered;

		// Shields: raised on a unit, the damage they take first, the hits they show.
		public onIdEvent OnActivateShield;
		public onDamageEvent OnModifyDamage;
		public onIdEvent OnVisualDamage;
		public onValueEvent OnAdjustedRadius;
		public onValueEvent OnCanCollectRepair;

		// The damage a mech takes, logged under its source's name.
		public onDamageLogEvent OnMechDamage;

		// The defense check of a tutorial battle: each standing defense raises the countdown.
		public onValueEvent OnDefenseStructure;
		public onEvent OnDefensesDestroyed;
		// A support structure's modifier changed, the turrets take it again.
		public onEvent OnStructureModifier;

		// A reward of the reward screen is collected.
		public OnInvokeReward InvokeReward;

		/// <summary>
		/// Told to the OnUnitKilled listeners; the first that acts on it sets handled.
		/// </summary>
		public class UnitKilledData
		{
			public int id;
			public bool handled;

			public UnitKilledData(int id)
			{
				this.id = id;
			}
		}

		/// <summary>
		/// Handed to the OnSpecialAbilityStart listeners: the unit's listener fills in the ability
		/// it starts and where it stands.
		/// </summary>
		public class SpecialAbilityData
		{
			public SpecialAbility ability;
			public Vector3 position;
		}
	}
}
