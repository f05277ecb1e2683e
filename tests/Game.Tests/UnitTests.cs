using System;
using System.Collections.Generic;
using combat;
using Engine;
using settings;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The units' state machines as their AIs build them, stepped frame by frame as the AI thread
	// (combat) or the structure's AI (home base) steps them.
	public class UnitTests : EngineTest
	{
		// A turret with its model's turret bone on its own transform, whose states the test steps.
		class TestTurret : TurretAI
		{
			public void Build(Statemachine machine)
			{
				createStates(machine);
			}

			public override Transform SourceTransform
			{
				get { return transform; }
			}
		}

		// The turret's gun, counting the shots the states fire at each target.
		class CountingWeapon : Weapon
		{
			public List<int> Shots = new List<int>();
			public List<Vector3> ShotsAt = new List<Vector3>();

			public CountingWeapon(GameObject owner, WeaponTemplate template) : base(owner, template, null)
			{
			}

			public override ShotResult shoot(int targetId)
			{
				Shots.Add(targetId);
				return ShotResult.Shot;
			}

			public override ShotResult shoot(Vector3 position)
			{
				ShotsAt.Add(position);
				return ShotResult.Shot;
			}
		}

		static GameObject unit(string name, Vector3 position)
		{
			GameObject obj = new GameObject(name);
			obj.transform.position = position;
			obj.AddComponent<UnitAI>();
			ObjectManager.instance.register(obj.GetInstanceID(), obj);
			ObjectManager.instance.registerPlayerUnit(obj);
			return obj;
		}

		static TestTurret makeTurret(out CountingWeapon weapon)
		{
			GameObject turretObj = new GameObject("turret");
			TestTurret turret = turretObj.AddComponent<TestTurret>();
			turret.Template = new UnitTemplate();
			WeaponTemplate gun = new WeaponTemplate();
			gun.MaxRange = 10f;
			gun.AimAngleRadians = Mathf.PI * 2f;
			gun.PreShotTime = 0.1f;
			gun.PostShotTime = 0.1f;
			weapon = new CountingWeapon(turretObj, gun);
			turret.Weapon = weapon;
			ObjectManager.instance.register(turretObj.GetInstanceID(), turretObj);
			return turret;
		}

		[Fact]
		public void TurretFindsAndFiresAtAUnitInRangeAndNotAtOneBeyondIt()
		{
			CountingWeapon weapon;
			TestTurret turret = makeTurret(out weapon);
			GameObject turretObj = turret.gameObject;
			GameObject far = unit("far", new Vector3(20f, 0f, 0f));
			GameObject near = null;
			try
			{
				Statemachine machine = new Statemachine(turretObj, "TurretAI");
				turret.Build(machine);
				ObjectManager.instance.store();
				machine.init("findTarget");
				for (int i = 0; i < 5; i++)
				{
					machine.update(0.05f);
				}
				// Only a unit 20 away: the turret (range 10) keeps scanning and fires at nothing.
				Assert.Equal("findTarget", machine.CurrentState);
				Assert.Empty(weapon.Shots);

				near = unit("near", new Vector3(0f, 0f, 6f));
				ObjectManager.instance.store();
				for (int i = 0; i < 5; i++)
				{
					machine.update(0.05f);
				}
				Assert.Equal("attackTarget", machine.CurrentState);
				Assert.Equal(near.GetInstanceID(), turret.Target);
				Assert.NotEmpty(weapon.Shots);
				Assert.All(weapon.Shots, id => Assert.Equal(near.GetInstanceID(), id));

				// The unit in range is gone: back to scanning, and still no shot at the far one.
				ObjectManager.instance.addToDestroy(near);
				int shots = weapon.Shots.Count;
				for (int i = 0; i < 5; i++)
				{
					machine.update(0.05f);
				}
				Assert.Equal("findTarget", machine.CurrentState);
				Assert.Equal(shots, weapon.Shots.Count);
			}
			finally
			{
				ObjectManager.instance.unregisterPlayerUnit(far);
				if (near != null)
				{
					ObjectManager.instance.unregisterPlayerUnit(near);
				}
				ObjectManager.instance.deinit();
			}
		}
			[Fact]
		public void ArtilleryMarksTheTargetFiresThereAndWaitsForTheShellBeforeTheNextShot()
		{
			CountingWeapon weapon;
			TestTurret turret = makeTurret(out weapon);
			int id = turret.gameObject.GetInstanceID();
			GameObject target = unit("target", new Vector3(4f, 0f, 3f));
			units.ArtilleryMarker marker = new units.ArtilleryMarker(turret, id);
			try
			{
				ObjectManager.instance.store();
				turret.Target = target.GetInstanceID();
				Statemachine machine = new Statemachine(turret.gameObject, "TurretAI");
				machine.addState("attackTarget", new units.states.TurretArtilleryAttackTargetState("done", "done", turret));
				machine.addState("done", new units.states.IdleState());
				machine.init("attackTarget");
				for (int i = 0; i < 20; i++)
				{
					machine.update(0.05f);
				}
				// One shell, at the marked target; no second before it has landed.
				Assert.Single(weapon.ShotsAt);
				Assert.Equal(new Vector3(4f, 0f, 3f), weapon.ShotsAt[0]);

				units.states.StateDispatcher.instance.OnStateEvent(id, "artilleryProjectileComplete");
				for (int i = 0; i < 20; i++)
				{
					machine.update(0.05f);
				}
				Assert.Equal(2, weapon.ShotsAt.Count);
				Assert.Equal("attackTarget", machine.CurrentState);
			}
			finally
			{
				marker.dispose();
				ObjectManager.instance.unregisterPlayerUnit(target);
				ObjectManager.instance.deinit();
			}
		}

		// Runs frames for the given seconds of game time, stepping the machine after each.
		static void runFor(Statemachine machine, float seconds)
		{
			for (float t = 0f; t < seconds; t += EngineHost.FrameStep)
			{
				EngineHost.RunFrame();
				machine.update(Time.deltaTime);
			}
		}

		[Fact]
		public void PadRestsIdleThenMaturesForItsMatureTimeThenHasResourcesAvailable()
		{
			Dictionary<string, object> config = (Dictionary<string, object>)MiniJSON.Json.Deserialize(@"{""stateMachines"": {""pad"": {
				""init"": ""idle"",
				""states"": [
					{""Name"": ""idle"", ""Class"": ""pad.PadIdleState""},
					{""Name"": ""mature"", ""Class"": ""pad.PadMatureState"", ""Success"": ""resources""},
					{""Name"": ""resources"", ""Class"": ""pad.PadResourcesAvailableState"", ""Success"": ""mature""}]}}}");
			StateMachineTemplate previous;
			StateMachineTemplate.Templates.TryGetValue("pad", out previous);
			world.WorldDispatcher.Init();
			utils.TimeUtils.Reset();
			try
			{
				StateMachineTemplate.Init(config);
				ObjectTemplate template = new ObjectTemplate();
				template.Id = "tradePad";
				template.Template = "TradePad";
				template.MatureTime = 3;
				GameObject pad = new GameObject("pad");
				pad.AddComponent<HomePadComponent>();
				Statemachine machine = StateMachineTemplate.createStateMachine(pad, template, null, "pad", true, units.StateMachineAI.EInitMode.Load, null);
				Assert.IsType<units.states.pad.PadStateMachine>(machine);

				runFor(machine, 5f);
				Assert.Equal("idle", machine.CurrentState);

				// The ship is sent off: the pad matures for its MatureTime (3 s of world time).
				machine.setState("mature");
				runFor(machine, 1.5f);
				Assert.Equal("mature", machine.CurrentState);
				Assert.Equal(0, pad.transform.childCount);
				runFor(machine, 2.5f);
				Assert.Equal("resources", machine.CurrentState);
				// Resources available: the ship has landed on the pad (beside it, the ready state's resource
				// marker, where the marker's prefab is loaded).
				Assert.NotNull(pad.transform.Find("TradePad_Ship(Clone)"));
			}
			finally
			{
				if (previous != null)
				{
					StateMachineTemplate.Templates["pad"] = previous;
				}
				else
				{
					StateMachineTemplate.Templates.Remove("pad");
				}
				world.WorldDispatcher.Dispose();
				utils.TimeUtils.Reset();
			}
		}
	}
}
