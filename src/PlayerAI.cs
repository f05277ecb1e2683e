/*
 * Drives a player-owned mech in combat on top of PlayerControlledAI. Start finds the turret, root
 * and weapon bones and builds the weapon and armor from the Home player's mech data. It then
 * registers a string-keyed state machine with the combat AI process and subscribes to
 * CombatDispatcher events. Those events are filtered by OwnerId and switch the mech between
 * deploy, idle, movement and special-ability states, while a CombatUI ability button mirrors its
 * ability status as bit flags. dispose undoes the registrations and subscriptions. A mech created
 * as a reinforcement stays out of PlayerMechs and hidden in the UI until deployReinforcement runs.
 */
using UnityEngine;
using System.Collections.Generic;
using PathManager=pathing.PathManager;
//using Structure=world.Structure; // unused alias of a type that does not exist
using Mech=world.Mech;
using ComponentUtils=world.ComponentUtils;
using Billboard=utils.Billboard;
using UnityUtils=utils.UnityUtils;
using MaterialCache=utils.MaterialCache;
using StateDispatcher=units.states.StateDispatcher;
using Player=world.Player;
using StoreEnum=Engine.ObjectManager.Store;
using ValidateResult=combat.CombatUtils.ValidateResult;
using ValidateType=combat.CombatUtils.ValidateType;
using StateMachine=Engine.Statemachine;
using ProcessManager=Engine.ProcessManager;
using AudioManager=Engine.audio.AudioManager;
using ObjectManager=Engine.ObjectManager;
using MeritTemplate=settings.MeritTemplate;
using UnitTemplate=settings.UnitTemplate;
using UserSerialization=world.UserSerialization;
using ComponentTemplate=settings.ComponentTemplate;
using ArmorTemplate=settings.ArmorTemplate;

public class PlayerAI : units.PlayerControlledAI
{
   /// <summary>
   /// Seconds between target searches in updateTarget; the countdown is reset to this value after
   /// each search.
   /// </summary>
   private static float NEW_TARGET_TIMEOUT = 0.5f;
   /// <summary>
   /// When true, each mech gets a CombatUI ability button, and its clicks, status bits and death
   /// are routed through it.
   /// </summary>
   public static bool TOGGLE_ABILITIES = true;
   
   public Mech Mech;
   /// <summary>
   /// Reinforcements skip addToCombat in Start, start in the "reinforcement" state with the upper
   /// body inactive, cannot be targets and do not prevent defeat; deployReinforcement clears the
   /// flag.
   /// </summary>
   public bool Reinforcement = false;
   /// <summary>
   /// While set, isValidTarget reports this mech as not targetable.
   /// </summary>
   public bool Deploying = false;
   
   /// <summary>
   /// Active speed modifiers, kept null rather than empty when there are none; their product is
   /// cached in m_speedModifier.
   /// </summary>
   private List<units.ISpeedModifier> m_speedModifiers;
   /// <summary>
   /// Bones found in Start by the names Bone_Weapon_01 upward; this stays null when the model has
   /// none, and the bone getters then return zero or null.
   /// </summary>
   private Transform[] m_specialAbilityTransforms;
   private StateMachine m_stateMachine;
   private units.UpperBodyAI m_upperBody;
   private float m_speedModifier = 1;
   private Transform m_rotate;
   private units.BipedController m_bipedController;
   private ArmorTemplate m_armor;
   private Vector3 m_destination;
   /// <summary>
   /// Countdown in seconds until the next retarget search.
   /// </summary>
   private float m_newTargetTimeout;
   /// <summary>
   /// Index into m_specialAbilityTransforms that is read by the bone getters and cycled by
   /// incCurrentSpecialAbilityBoneIndex.
   /// </summary>
   private int m_currentSpecialAbilityBoneIndex = 0;
   private int m_numSpecialAbilityBoneIndices;
   /// <summary>
   /// True only during the setState("moveToPosition") call made from onMove, and exposed through
   /// MoveEvent for that span.
   /// </summary>
   private bool m_moveEvent;
   /// <summary>
   /// Passed to DeployState when the "deploy" state is created.
   /// </summary>
   public static float DEPLOY_TIMEOUT = 2;
   /// <summary>
   /// Cleared through allowDisable(false) to make ValidTargetForDisable refuse every attacker.
   /// </summary>
   private bool m_allowDisable = true;
   private bool m_allowSpawnTrigger = true;
   
   protected override void Start()
   {
      // Runs the base setup first, which gathers the renderers and the EMP material in
      // PlayerControlledAI.
      base.Start();
      m_newTargetTimeout = NEW_TARGET_TIMEOUT;
      int instanceId = gameObject.GetInstanceID();
      ObjectManager.instance.registerPlayerUnit(gameObject);
      // Reinforcements are kept out of PlayerMechs and the CharacterAdded event here;
      // deployReinforcement and activateAbilityButton do both later.
      if (!Reinforcement)
      {
         addToCombat();
         combat.CombatDispatcher.instance.OnCharacterAdded(gameObject);
      }
      // The aiming bone is looked up as "Turret" and then "TURRET"; missing both is reported
      // through Logger.Crash.
      m_rotate = UnityUtils.getTransform(gameObject, "Turret");
      if (m_rotate == null)
      {
         m_rotate = UnityUtils.getTransform(gameObject, "TURRET");
         if (m_rotate == null)
         {
            Logger.Crash("no rotate bone for PlayerAI");
         }
      }
      Transform root = UnityUtils.getRoot(gameObject);
      if (root == null)
      {
         Logger.Crash("no root bone for PlayerAI");
      }
      Locomotor locomotor = gameObject.GetComponent<Locomotor>();
      // The biped controller turns the root and the turret at the Locomotor's RotateSpeed and is
      // advanced in updatePosition.
      m_bipedController = new units.BipedController(instanceId, locomotor.RotateSpeed, root, m_rotate);
      List<Transform> specialTrans = new List<Transform>();
      // Collects Bone_Weapon_01, Bone_Weapon_02 and so on up to 09, stopping at the first missing
      // name; a model with 01 and 02 but no 03 yields two bones.
      for (int i = 1; i < 10; ++i)
      {
         Transform weaponTrans = UnityUtils.getTransform(gameObject, "Bone_Weapon_0" + i);
         if (weaponTrans == null)
         {
            break;
         }
         specialTrans.Add(weaponTrans);
      }
      m_numSpecialAbilityBoneIndices = specialTrans.Count;
      if (m_numSpecialAbilityBoneIndices > 0)
      {
         m_specialAbilityTransforms = specialTrans.ToArray();
      }
      // Weapon and armor come from the Home player's component data for this Mech, and the range
      // and auto-reload bonuses from its components are added onto the weapon.
      Player player = Player.getPlayer(UserSerialization.ELocation.Home);
      ComponentTemplate weaponTemplate = player.getComponent(Mech, "Weapon", false, true);
      Weapon = combat.Weapon.Create(gameObject, weaponTemplate.Weapon, weaponTemplate, Mech);
      float additionalWeaponRange = ComponentUtils.weaponRangeAddition(Mech, player.MechData, false);
      float additionalAutoReload = ComponentUtils.weaponAutoReloadAddition(Mech, player.MechData);
      Weapon.AdditionalRange = additionalWeaponRange;
      Weapon.AdditionalAutoReload = additionalAutoReload;
      m_armor = ComponentUtils.getArmor(Mech, player.MechData);
      // States name their follow-up states by string. For example, "reinforcement" leads to
      // "deploy", and DeployState receives "idle", "moveToPosition" and DEPLOY_TIMEOUT.
      m_stateMachine = new StateMachine(gameObject, "PlayerAI");
      m_stateMachine.addState("deploy", new units.states.DeployState("idle", "moveToPosition", this, DEPLOY_TIMEOUT));
      m_stateMachine.addState("idle", new units.states.MechIdleState("avoidToPosition", this));
      m_stateMachine.addState("moveToPosition", new units.states.MoveOnPathState("idle", "idle", gameObject));
      m_stateMachine.addState("avoidToPosition", new units.states.MoveOnPathState("idle", "idle", gameObject));
      m_stateMachine.addState("reinforcement", new units.states.ReinforcementState("deploy", this));
      m_stateMachine.addState("specialAbilityIdle", new units.states.SpecialAbilityIdleState("moveToPosition", "idle", m_stateMachine, this));
      m_stateMachine.addState("moveToAbility", new units.states.MoveToAbilityState("idle", "idle", gameObject));
      m_stateMachine.addState("pauseMove", new units.states.PauseMoveState("moveToPosition", null, m_stateMachine, this));
      // Reinforcements start in "reinforcement" and others in "deploy". In replay mode a
      // reinforcement is deployed when StateDispatcher raises OnEnterGame with its id.
      if (Reinforcement)
      {
         CombatInstance.AIProcess.addStateMachine(m_stateMachine, "reinforcement");
         if (combat.CombatState.Mode == combat.CombatState.EMode.Replay)
         {
            StateDispatcher.instance.OnEnterGame += onEnterGame;
         }
      }
      else
      {
         CombatInstance.AIProcess.addStateMachine(m_stateMachine, "deploy");
      }
      m_upperBody = new units.UpperBodyAI(gameObject, this);
      if (Reinforcement)
      {
         // The upper body stays inactive until deployReinforcement calls reinforce on it.
         m_upperBody.Activate(false);
      }
      if (TOGGLE_ABILITIES)
      {
         addAbilityButton();
      }
      // Dispatcher events are shared by every unit, so each handler checks OwnerId. dispose
      // removes these same six handlers.
      combat.CombatDispatcher.instance.OnIdle += onIdle;
      combat.CombatDispatcher.instance.OnMove += onMove;
      combat.CombatDispatcher.instance.OnMoveToAbility += onMoveToAbility;
      combat.CombatDispatcher.instance.OnSpecialAbilityStart += onSpecialAbilityStart;
      combat.CombatDispatcher.instance.OnSpecialAbilityExecute += onSpecialAbilityExecute;
      combat.CombatDispatcher.instance.OnCombatComplete += onCombatComplete;
   }
   protected override void OnDestroy()
   {
      // No teardown while the application is quitting.
      if (ProcessManager.ApplicationQuitting)
      {
         return;
      }
      // m_stateMachine is non-null only until dispose has run, for example from Killed, so dispose
      // runs once.
      if (m_stateMachine != null)
      {
         dispose();
      }
      m_specialAbilityTransforms = null;
      Mech = null;
      UnityUtils.destroyEverything(gameObject);
      base.OnDestroy();
   }
   public override void Killed()
   {
      // EMP and speed modifiers are cleared before dispose because removeEMP calls updatePosition,
      // which uses m_bipedController, and dispose sets that controller to null.
      m_bipedController.die();
      removeEMP();
      removeSpeedModifiers();
      dispose();
      StateDispatcher.setAnimation(OwnerId, units.MechAnimController.EMode.Die, true);
      ObjectManager.instance.addToDestroy(gameObject);
      // Killed mechs are recorded with true here; survivors are recorded with false in
      // onCombatComplete.
      combat.CombatState.instance.addInvadingMech(Mech, gameObject, true);
      disable();
      if (TOGGLE_ABILITIES)
      {
         // Detaches the click handler, sets the Dead bit on the button and passes the mech's game
         // object by ref to OnMechKilled listeners.
         combat.AbilityButton button = CombatUI.Instance.AbilityButtonScripts[OwnerId];
         if (button.OnClick != null)
         {
            button.OnClick -= onAbilityClick;
         }
         setAbilityState((int)combat.AbilityButton.EStatus.Dead, true);
         if (StateDispatcher.instance.OnMechKilled != null)
         {
            object data = gameObject;
            StateDispatcher.instance.OnMechKilled(OwnerId, ref data);
         }
      }
      units.UnitFactory.CreateRescueBot(gameObject, true);
   }
   /// <summary>
   /// Releases the weapon, the dispatcher subscriptions, the state machine, the biped controller
   /// and the upper body. It also takes the mech out of the player-unit registry and PlayerMechs
   /// and raises OnCharacterRemoved.
   /// </summary>
   private void dispose()
   {
      if (Weapon != null)
      {
         Weapon.dispose();
      }
      combat.CombatDispatcher.instance.OnIdle -= onIdle;
      combat.CombatDispatcher.instance.OnMove -= onMove;
      combat.CombatDispatcher.instance.OnMoveToAbility -= onMoveToAbility;
      combat.CombatDispatcher.instance.OnSpecialAbilityStart -= onSpecialAbilityStart;
      combat.CombatDispatcher.instance.OnSpecialAbilityExecute -= onSpecialAbilityExecute;
      combat.CombatDispatcher.instance.OnCombatComplete -= onCombatComplete;
      // Removing a handler that was never added to a C# event has no effect, so non-replay and
      // non-reinforcement mechs pass through here unchanged.
      StateDispatcher.instance.OnEnterGame -= onEnterGame;
      CombatInstance.AIProcess.removeStateMachine(m_stateMachine);
      m_stateMachine = null;
      m_bipedController.dispose();
      m_bipedController = null;
      ObjectManager.instance.unregisterPlayerUnit(gameObject);
      removeFromCombat();
      m_upperBody.dispose();
      m_upperBody = null;
   }
   
   public override bool MoveEvent 
   { 
      get
      {
         return m_moveEvent;
      }
   }
   public override Transform SourceTransform
   {
      get { return m_rotate; }
   }
   /// <summary>
   /// Only mechs that are no longer flagged as reinforcements count toward preventing defeat.
   /// </summary>
   public override bool preventsDefeat()
   {
      return !Reinforcement;
   }
   /// <summary>
   /// Advances to the next special-ability bone and wraps around: with three bones the index runs
   /// 0, 1, 2, 0.
   /// </summary>
   public override void incCurrentSpecialAbilityBoneIndex()
   {
      ++m_currentSpecialAbilityBoneIndex;
      m_currentSpecialAbilityBoneIndex %= m_numSpecialAbilityBoneIndices;
   }
   public override Vector3 getBonePosition()
   {
      if (m_specialAbilityTransforms != null)
      {
         return m_specialAbilityTransforms[m_currentSpecialAbilityBoneIndex].position;
      }
      return Vector3.zero;
   }
   public override Transform getBoneTransform()
   {
      if (m_specialAbilityTransforms != null)
      {
         return m_specialAbilityTransforms[m_currentSpecialAbilityBoneIndex];
      }
      return null;
   }
   
   /// <summary>
   /// The template always comes from Mech, and the setter discards the assigned value.
   /// </summary>
   public override UnitTemplate Template
   {
      get 
      {
         return Mech.Template;
      }
      set { }
   }
   
   public override int PathingPriority 
   {
      get 
      {
         return 100;
      }   
   }
   public override float AimingOffset
   {
      get 
      {
         return 1.5f;
      }
   }
   
   public override Vector3 Destination 
   {
      get
      {
         return m_destination;
      }
      set
      {
         m_destination = value;
      }
   }
   /// <summary>
   /// With add true, a new modifier is appended, and a duplicate is reported through Logger.Crash.
   /// With add false, the modifier is removed and the list is set back to null when it empties.
   /// Both paths recompute and broadcast the product.
   /// </summary>
   public override void addSpeedModifier(units.ISpeedModifier modifier, bool add = true)
   {
      if (add)
      {
         if (m_speedModifiers == null)
         {
            m_speedModifiers = new List<units.ISpeedModifier>();
         }
         if (m_speedModifiers.Contains(modifier))
         {
            Logger.Crash("adding modifer " + modifier.GetType() + " more than once");
         }
         m_speedModifiers.Add(modifier);
      }
      else if (m_speedModifiers != null)
      {
         m_speedModifiers.Remove(modifier);
         if (m_speedModifiers.Count == 0)
         {
            m_speedModifiers = null;
         }
      }
      calculateSpeedModifier();
   }
   /// <summary>
   /// Calls for other owners are ignored; the button update is queued through
   /// ProcessManager.addCallback with 0 rather than applied in place.
   /// </summary>
   public override void StartedUseOfAbility(int ownerId, bool radialTween)
   {
      if (OwnerId != ownerId)
      {
         return;
      }
      ProcessManager.instance.addCallback(0, delegate(object data)
      {
         CombatUI.Instance.AbilityButtonScripts[OwnerId].startedUseOfAbility(radialTween);
      }, null);
   }
   public override void CanceledUseOfAbility(int ownerId)
   {
      if (OwnerId != ownerId)
      {
         return;
      }
      ProcessManager.instance.addCallback(0, delegate(object data)
      {
         CombatUI.Instance.AbilityButtonScripts[OwnerId].canceledUseOfAbility();
      }, null);
   }
   /// <summary>
   /// Multiplies all modifiers starting from 1. For example, 0.5 and 0.8 give 0.4, and with no
   /// modifiers the result is 1. OnSpeedModifierUpdated listeners receive the result.
   /// </summary>
   private void calculateSpeedModifier()
   {
      m_speedModifier = 1;
      if (m_speedModifiers != null)
      {
         foreach (units.ISpeedModifier modifier in m_speedModifiers)
         {
            m_speedModifier *= modifier.Modifier;
         }
      }
      if (StateDispatcher.instance.OnSpeedModifierUpdated != null)
      {
         StateDispatcher.instance.OnSpeedModifierUpdated(OwnerId, m_speedModifier);
      }
   }
   public override float SpeedModifier
   {
      get { return m_speedModifier; }
   }
   /// <summary>
   /// Adds the amount to CombatState.DamageLog under the source name and records each distinct
   /// source id once in DamageRecord. Both entries are created together, so the DamageRecord lookup
   /// below always finds a list. Two hits of 10 from name "X" with id 7 leave 20 and [7]. A null
   /// source name logs nothing.
   /// </summary>
   public override void logDamage(float amount, int sourceId, string sourceName)
   {
      if (sourceName == null)
      {
      }
      else
      {
         if (!combat.CombatState.DamageLog.ContainsKey(sourceName))
         {
            combat.CombatState.DamageLog[sourceName] = 0;
            combat.CombatState.DamageRecord[sourceName] = new List<int>();
         }
         combat.CombatState.DamageLog[sourceName] += amount;
         if (!combat.CombatState.DamageRecord[sourceName].Contains(sourceId))
         {
            combat.CombatState.DamageRecord[sourceName].Add(sourceId);
         }
         if (combat.CombatDispatcher.instance.OnMechDamage != null)
         {
            combat.CombatDispatcher.instance.OnMechDamage(sourceName, amount);
         }
         // Merit tracking follows every logged hit, and mechKilled also runs once ObjectManager
         // reports this owner destroyed.
         MeritTemplate.concurrentDamage(sourceName, sourceId);
         if (ObjectManager.instance.destroyed(OwnerId))
         {
            MeritTemplate.mechKilled(sourceName, this, sourceId);
         }
      }
   }
   
   #region Events
   private void onMoveToAbility(int id, Vector3 pos)
   {
      if (OwnerId == id)
      {
         // Both Position and Destination jump to the ability position before the state machine
         // enters "moveToAbility".
         Position = pos;
         Destination = pos;
         m_stateMachine.setState("moveToAbility");
      }
   }
   private void onMove(int id, Vector3 pos)
   {
      if (OwnerId == id)
      {
         // The distance is measured against the previous destination, before it is overwritten.
         float dist = Vector3.Distance(pos, Destination);
         Position = pos;
         Destination = pos;
         // In these three states the new destination goes to OnSetDestination listeners and the
         // state is left alone. Otherwise only a change of more than 0.5 units enters
         // "moveToPosition"; a destination 0.3 away updates the fields only.
         if (m_stateMachine.CurrentState == "deploy" || 
            m_stateMachine.CurrentState == "specialAbilityIdle" || 
            m_stateMachine.CurrentState == "pauseMove")
         {
            StateDispatcher.instance.OnSetDestination(id, pos);
         }
         else if (dist > 0.5f)
         {
            m_moveEvent = true;
            m_stateMachine.setState("moveToPosition");
            m_moveEvent = false;
         }
      }
   }
   private void onIdle(int id, object data)
   {
      if (OwnerId == id)
      {
         m_stateMachine.setState("specialAbilityIdle");
      }
   }
   private void onSpecialAbilityExecute(int id, object data)
   {
      // Only abilities whose template sets StallAI interrupt the mech. A mech on its path moves to
      // "pauseMove", which names "moveToPosition" as its next state, and any other state goes to
      // "specialAbilityIdle".
      if (data != null && OwnerId == id)
      {
         var ability = (units.SpecialAbility)data;
         if (ability.Template.StallAI)
         {
            if (m_stateMachine.CurrentState == "moveToPosition")
            {
               m_stateMachine.setState("pauseMove");
            }
            else
            {
               m_stateMachine.setState("specialAbilityIdle");
            }
         }
      }
   }
   private void onSpecialAbilityStart(int id, object data)
   {
      // Ignored while EMP is active. The target is cleared, the shared ability data is filled with
      // a new ability and the current position, and the data is handed to the upper body.
      if (OwnerId == id && canAcceptOrders())
      {
         var abilityData = (combat.CombatDispatcher.SpecialAbilityData)data;
         Target = 0;
         abilityData.ability = createSpecialAbility();
         abilityData.position = gameObject.transform.position;
         m_upperBody.doSpecialAbility(abilityData);
      }
   }
   /// <summary>
   /// Each part is checked for null before use; the mech returns to "idle", its weapon and upper
   /// body are stood down, and non-reinforcements are recorded as surviving.
   /// </summary>
   private void onCombatComplete()
   {
      if (m_stateMachine != null)
      {
         m_stateMachine.setState("idle");
         if (!Reinforcement)
         {
            combat.CombatState.instance.addInvadingMech(Mech, gameObject, false);
         }
      }
      if (Weapon != null)
      {
         Weapon.combatComplete();
      }
      if (m_upperBody != null)
      {
         m_upperBody.Activate(false);
      }
   }
   #endregion
   /// <summary>
   /// An ability is also unavailable while EMP is active.
   /// </summary>
   public override bool AbilityReady()
   {
      return canAcceptOrders() && base.AbilityReady();
   }
   public override units.UpperBodyAI UpperBody
   {
      get { return m_upperBody; }
   }
   protected override StateMachine Statemachine
   {
      get { return m_stateMachine; }
   }
   /// <summary>
   /// Picks the ability class by prefix of the mech template's SpecialAbility name; the first
   /// matching prefix in this order wins, so "Dash2" builds a Dash. An unmatched name is reported
   /// through Logger.Crash and the result is null.
   /// </summary>
   private units.SpecialAbility createSpecialAbility()
   {
      if (SpecialAbilityTemplate.StartsWith("DrunkMissiles"))
      {
         return new units.DrunkenMissiles(OwnerId, Mech, SpecialAbilityTemplate);
      }
      if (SpecialAbilityTemplate.StartsWith("Dash"))
      {
         return new units.Dash(OwnerId, Mech, SpecialAbilityTemplate);
      }
      if (SpecialAbilityTemplate.StartsWith("CuttingLaser"))
      {
         return new units.CuttingLaser(gameObject, Mech, SpecialAbilityTemplate);
      }
      if (SpecialAbilityTemplate.StartsWith("Shield"))
      {
         return new units.Shield(gameObject, Mech, SpecialAbilityTemplate);
      }
      if (SpecialAbilityTemplate.StartsWith("Drones"))
      {
         return new units.Drones(OwnerId, Mech, SpecialAbilityTemplate);
      }
      if (SpecialAbilityTemplate.StartsWith("Blink"))
      {
         return new units.Blink(OwnerId, Mech, SpecialAbilityTemplate);
      }
      Logger.Crash("special ability " + SpecialAbilityTemplate + " not handled");
      return null;
   }
   protected override void updatePosition(float time)
   {
      // The base step runs the EMP countdown and the material swap before the biped controller is
      // advanced.
      base.updatePosition(time);
      m_bipedController.update(time);
   }
   #region EMP
   protected override void setEMP(bool disabled)
   {
      // Besides the base's pending material swap, the upper body is deactivated for the EMP and
      // the Stunned bit is set or cleared on the ability button.
      base.setEMP(disabled);
      m_upperBody.Activate(!disabled);
      setAbilityState((int)combat.AbilityButton.EStatus.Stunned, disabled);
   }
   public override void allowDisable(bool allow)
   {
      m_allowDisable = allow;
   }
   /// <summary>
   /// Returns false when allowDisable(false) was called; otherwise the base rule applies.
   /// </summary>
   public override bool ValidTargetForDisable(int attackerId)
   {
      if (!m_allowDisable)
      {
         return false;
      }
      return base.ValidTargetForDisable(attackerId);
   }
   #endregion
   #region SpawnTrigger
   public override void allowSpawnTrigger(bool allow)
   {
      m_allowSpawnTrigger = allow;
   }
   public override bool triggersSpawn()
   {
      return m_allowSpawnTrigger;
   }
   #endregion
   
   /// <summary>
   /// Without armor, damage is taken unscaled, at a multiplier of 1.
   /// </summary>
   public override float damageMultiplier(string attacker)
   {
      if (m_armor != null)
      {
         return m_armor.getDamageMultiplier(attacker);
      }
      return 1;
   }
   /// <summary>
   /// validateTarget calls this when x/z line of sight is blocked.
   /// </summary>
   protected override ValidateResult getBlockedLOSResult(Vector2 pos1, Vector2 pos2, StoreEnum targetStore, ValidateType validateType)
   {
      return ValidateResult.Failure; //prevent shooting over buildings
   }
   
   protected override bool isValidTarget()
   {
      // Reinforcements and deploying mechs cannot be targeted.
      if (Reinforcement || Deploying)
      {
         return false;
      }
      return base.isValidTarget();
   }
   /// <summary>
   /// The countdown pauses while the weapon cannot retarget. With 0.2 s steps, the third call takes
   /// 0.5 below zero and searches. int.MinValue means nothing was found, and the current target is
   /// kept.
   /// </summary>
   public override void updateTarget(int ownerId, float time)
   {
      if (!Weapon.canRetarget())
      {
         return;
      }
      m_newTargetTimeout -= time;
      if (m_newTargetTimeout <= 0)
      {
         int newTargetId = combat.CombatUtils.getTarget(ownerId, ObjectManager.instance.CopyEnemyUnits());
         if (newTargetId != int.MinValue && Target != newTargetId)
         {
            Target = newTargetId;
         }
         m_newTargetTimeout = NEW_TARGET_TIMEOUT;
      }
   }
   public override bool UseAngleForTargeting { get { return true; } }
   public override float TargetAquireRange
   {
      get { return Weapon.Template.MaxRange; }
   }
   public override string SpecialAbilityTemplate 
   {
      get
      {
         return Mech.Template.SpecialAbility;
      }
   }
   /// <summary>
   /// Each removal goes through addSpeedModifier, so the product is recomputed and broadcast. The
   /// loop ends when the list turns null.
   /// </summary>
   private void removeSpeedModifiers()
   {
      while (m_speedModifiers != null && m_speedModifiers.Count > 0)
      {
         addSpeedModifier(m_speedModifiers[0], false);
      }
   }
   
   /// <summary>
   /// The grid's first child is used as is only for a non-reinforcement when the grid still has one
   /// child and PlayerMechs has no more entries than children; otherwise it is copied. The first
   /// mech uses it, and the second sees two players against one child and copies it. Reinforcement
   /// buttons start hidden, and replays get no click handler.
   /// </summary>
   private void addAbilityButton()
   {
      UIGrid grid = CombatUI.Instance.AbilityGrid;
      grid.gameObject.SetActive(true);
      Transform transform = grid.transform.GetChild(0);
      GameObject buttonObj = transform.gameObject;
      int numPlayers = ObjectManager.instance.PlayerMechs.Count;
      if (Reinforcement || 
         numPlayers > grid.transform.childCount || 
         grid.transform.childCount > 1)
      {
         buttonObj = UnityUtils.copy(transform.gameObject);
      }
      combat.AbilityButton ability = CombatUI.Instance.setAbilityButton(OwnerId, buttonObj);
      ability.Mech = Mech;
      if (combat.CombatState.Mode != combat.CombatState.EMode.Replay)
      {
         ability.OnClick += onAbilityClick;
      }
      ability.Status = (int)combat.AbilityButton.EStatus.Enabled;
      buttonObj.SetActive(Reinforcement == false);
      grid.Reposition();
      utils.NGUIUtils.centreTable(grid);
   }
   /// <summary>
   /// Puts this mech's button into the slot of the button registered under existing, hides that
   /// button and shows this one. deployReinforcement calls this before clearing Reinforcement, so
   /// OnCharacterAdded fires here for a reinforcement.
   /// </summary>
   public void activateAbilityButton(int existing)
   {
      GameObject existingButton = CombatUI.Instance.AbilityButtonScripts[existing].gameObject;
      GameObject newButton = CombatUI.Instance.AbilityButtonScripts[OwnerId].gameObject;
      newButton.transform.position = existingButton.transform.position;
      newButton.transform.localPosition = existingButton.transform.localPosition;
      existingButton.SetActive(false);
      newButton.SetActive(true);
      if (Reinforcement)
      {
         combat.CombatDispatcher.instance.OnCharacterAdded(gameObject);
      }
   }
   protected override void setAbilityPercent(float percent)
   {
      base.setAbilityPercent(percent);
      CombatUI.Instance.AbilityButtonScripts[OwnerId].setFillAmount(percent);
   }
   protected override void showAbilityReady()
   {
      CombatUI.Instance.playAbilityChargeUp(OwnerId);
   }
   /// <summary>
   /// status is a bit flag: add ORs it into the button's Status, and removal clears only that bit
   /// with AND NOT. For example, Enabled|Stunned with Stunned removed leaves Enabled. Nothing
   /// changes in the UI when no button is registered for OwnerId.
   /// </summary>
   public override void setAbilityState(int status, bool add)
   {
      base.setAbilityState(status, add);
      if (settings.ClientSettings.ABILITY_BUTTON_DEBUG)
      {
         Logger.Crash("PlayerAI setAbilityState OwnerId=" + OwnerId + " status=" + status + " add=" + add);
      }
      if (CombatUI.Instance.AbilityButtonScripts.ContainsKey(OwnerId))
      {
         if (add)
         {
            CombatUI.Instance.AbilityButtonScripts[OwnerId].Status |= status;
         }
         else
         {
            CombatUI.Instance.AbilityButtonScripts[OwnerId].Status &= ~status;
         }
         CombatUI.Instance.AbilitySpriteDirty = true;
      }
   }
   private void onEnterGame(int id, object data)
   {
      if (id == OwnerId)
      {
         // The OnEnterGame payload is the drop position, unboxed as a Vector3.
         deployReinforcement((Vector3)data);
      }
   }
   public void deployReinforcement(Vector3 pos)
   {
      // ReinforcementMapping gives, for this object's instance id, the owner id whose button slot
      // it takes over. The steps run in order: the button swap happens while the mech is still
      // flagged, the flag is cleared, the mech enters "deploy", the upper body reactivates, and
      // the object is moved and deactivated while its drop pod is created. Only after that does it
      // join PlayerMechs.
      int existing = combat.CombatState.instance.ReinforcementMapping[gameObject.GetInstanceID()];
      activateAbilityButton(existing);
      Reinforcement = false;
      if (StateDispatcher.instance.OnReinforce != null)
      {
         StateDispatcher.instance.OnReinforce(OwnerId, null);
      }
      m_stateMachine.setState("deploy");
      m_upperBody.reinforce();
      gameObject.transform.position = pos;
      gameObject.SetActive(false);
      units.DropPodMech.CreateDropPod(gameObject, 0);
      AudioManager.Instance.queue("deployPosition", 0);
      addToCombat();
   }
   private void addToCombat()
   {
      ObjectManager.instance.PlayerMechs.Add(gameObject);
      // Recomputing here broadcasts the current speed modifier for the mech that just entered
      // combat.
      calculateSpeedModifier();
   }
   private void removeFromCombat()
   {
      if (combat.CombatDispatcher.instance.OnCharacterRemoved != null)
      {
         combat.CombatDispatcher.instance.OnCharacterRemoved(gameObject.GetInstanceID());
      }
      ObjectManager.instance.PlayerMechs.Remove(gameObject);
   }
   private void onAbilityClick(combat.AbilityButton button)
   {
      // Clicks are ignored while time is stopped, for reinforcements, for another mech's button,
      // and when the ability is not ready. OnAbilityTriggered fires only when OnAbilityToggled has
      // listeners, and then OnAbilityToggled receives this AI.
      if (System.Math.Abs(Time.timeScale) > 0.0001)
      {
         if (Reinforcement)
         {
            return;
         }
         if (button.Mech == Mech && AbilityReady())
         {
            if (settings.ClientSettings.ABILITY_BUTTON_DEBUG)
            {
               Logger.Crash("PlayerAI onAbilityClick OwnerId=" + OwnerId);
            }
            if (combat.CombatDispatcher.instance.OnAbilityToggled != null)
            {
               if (combat.CombatDispatcher.instance.OnAbilityTriggered != null)
               {
                  combat.CombatDispatcher.instance.OnAbilityTriggered(OwnerId, null);
               }
               combat.CombatDispatcher.instance.OnAbilityToggled(OwnerId,this);
            }
         }
      }
   }
}
