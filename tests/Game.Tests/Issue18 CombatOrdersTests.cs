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
		// The rig dropped in the tutorial battle is the one selected: a tap on the ground elsewhere (on the
		// enemy's turret) sends it there (CombatDispatcher.OnMove with its id), and its state machine
		// walks it over.
		[Fact]
		public void ATapOnTheGroundSendsTheSelectedRigThere()
		{
			Boot(HomeBaseShown);
			foreach (string line in new[] { "click Hangar01(Clone)", "wait 1", "click Hangar(Clone)/Hangar/Button Buy", "wait 1",
				"click Empty/Button Market", "wait 1", "click Market/Scroll View/Grid/Panel", "click AlertItem(Clone)/2Buttons/Button02",
				"wait 2", "click Nav Bar/Button Close", "wait 1" })
			{
				HostProgram.Execute(line, TextWriter.Null);
			}
			List<int> moved = new List<int>();
			StringWriter commands = new StringWriter();
			string log = CaptureOutput(() =>
			{
				Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<WorldInstance>().enabled, 400));
				HostProgram.Execute("click Button Attack", commands);
				Assert.True(RunUntil(() => HostProgram.FindByPath("DeployZone(Clone)") != null, 400));
				HostProgram.Execute("press DeployZone(Clone)", commands);
				// The rig lands and ends its deploy.
				Assert.True(RunUntil(() => Engine.ObjectManager.instance.PlayerMechs.Count == 1 && !Engine.ObjectManager.instance.PlayerMechs[0].GetComponent<PlayerAI>().Deploying
					&& GroupControl.instance.SelectedUnits.Count == 1, 400));
				EngineHost.RunFrames(10);
				GameObject mech = Engine.ObjectManager.instance.PlayerMechs[0];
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
	}
}
