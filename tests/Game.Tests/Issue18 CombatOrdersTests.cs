using System;
using System.Collections.Generic;
using System.IO;
using combat;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// Orders to the rigs in a fight, as the host gives them.
	public partial class StartTests
	{
		// A new player buys a rig and attacks: the tutorial battle, the rig dropped and its deploy over.
		static GameObject DropTheRig(TextWriter commands)
		{
			foreach (string line in new[] { "click Hangar01(Clone)", "wait 1", "click Hangar(Clone)/Hangar/Button Buy", "wait 1",
				"click Empty/Button Market", "wait 1", "click Market/Scroll View/Grid/Panel", "click AlertItem(Clone)/2Buttons/Button02",
				"wait 2", "click Nav Bar/Button Close", "wait 1" })
			{
				HostProgram.Execute(line, TextWriter.Null);
			}
			Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<WorldInstance>().enabled, 400));
			HostProgram.Execute("click Button Attack", commands);
			Assert.True(RunUntil(() => HostProgram.FindByPath("DeployZone(Clone)") != null, 400));
			HostProgram.Execute("press DeployZone(Clone)", commands);
			Assert.True(RunUntil(() => Engine.ObjectManager.instance.PlayerMechs.Count == 1 && !Engine.ObjectManager.instance.PlayerMechs[0].GetComponent<PlayerAI>().Deploying
				&& GroupControl.instance.SelectedUnits.Count == 1, 400));
			EngineHost.RunFrames(10);
			return Engine.ObjectManager.instance.PlayerMechs[0];
		}

		// The rig dropped is the one selected: a tap on the ground elsewhere (on the enemy's turret) sends
		// it there (CombatDispatcher.OnMove with its id), and its state machine walks it over.
		[Fact]
		public void ATapOnTheGroundSendsTheSelectedRigThere()
		{
			Boot(HomeBaseShown);
			List<int> moved = new List<int>();
			StringWriter commands = new StringWriter();
			string log = CaptureOutput(() =>
			{
				GameObject mech = DropTheRig(commands);
				Vector3 turret = HostProgram.FindByPath("Turret02_01(Clone)").transform.position;
				float before = Vector3.Distance(mech.transform.position, turret);
				CombatDispatcher.onPositionEvent onMove = (int id, Vector3 pos) => moved.Add(id);
				CombatDispatcher.instance.OnMove += onMove;
				HostProgram.Execute("press Turret02_01(Clone)", commands);
				EngineHost.RunFrames(60);
				CombatDispatcher.instance.OnMove -= onMove;
				Assert.Equal(new List<int> { mech.GetInstanceID() }, moved);
				Assert.True(Vector3.Distance(mech.transform.position, turret) < before - 5f);
			});
			Assert.Equal("", commands.ToString());
			Assert.DoesNotContain("Exception", log);
		}

		// The ability button arms the rig's dash; a tap on a structure in its reach sends it off, and the
		// rig's upper body runs it to its end: the hit and the ability reported complete.
		[Fact]
		public void TheAbilityButtonSendsTheRigsDashAtTheStructureTapped()
		{
			Boot(HomeBaseShown);
			List<int> completed = new List<int>();
			StringWriter commands = new StringWriter();
			string log = CaptureOutput(() =>
			{
				GameObject mech = DropTheRig(commands);
				HostProgram.Execute("press Turret02_01(Clone)", commands);
				EngineHost.RunFrames(60);
				CombatDispatcher.onIdEvent onComplete = (int id, object data) => completed.Add(id);
				CombatDispatcher.instance.OnSpecialAbilityComplete += onComplete;
				HostProgram.Execute("click Ability/Sprite Icon", commands);
				EngineHost.RunFrames(2);
				HostProgram.Execute("press Dock01(Clone)", commands);
				RunUntil(() => completed.Count > 0, 200);
				CombatDispatcher.instance.OnSpecialAbilityComplete -= onComplete;
				Assert.Equal(new List<int> { mech.GetInstanceID() }, completed);
				Assert.NotNull(HostProgram.FindByPath("DashHitFX(Clone)"));
			});
			Assert.Equal("", commands.ToString());
			Assert.DoesNotContain("Exception", log);
		}
	}
}
