using System.Collections.Generic;
using Engine;
using settings;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// A tutorial sequence from its config form, run by tutorial.TutorialExecuter on the stand-in loop.
	public class TutorialTests : EngineTest
	{
		static GameObject structure(string template, Vector3 position)
		{
			GameObject obj = new GameObject(template);
			obj.transform.position = position;
			obj.AddComponent<StoredDataModule>().Template = template;
			obj.AddComponent<BoxCollider>();
			ObjectManager.instance.register(obj.GetInstanceID(), obj);
			return obj;
		}

		static Dictionary<string, object> step(string type, params object[] values)
		{
			Dictionary<string, object> data = new Dictionary<string, object> { { "Type", type } };
			for (int i = 0; i < values.Length; i += 2)
			{
				data[(string)values[i]] = values[i + 1];
			}
			return data;
		}

		static void tap(Vector3 screen)
		{
			WorldInput.instance.OnStart(screen);
			WorldInput.instance.OnEnd(screen);
		}

		[Fact]
		public void ASequenceRunsItsStepsInOrderEachWaitingForItsEventThenCompletes()
		{
			combat.CombatDispatcher.instance = new combat.CombatDispatcher();
			WorldInput.Init();
			LayerManager layers = new LayerManager();
			GameObject camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			// The camera at the origin looks along +z: the screen's centre is over the extractor.
			structure("extractor01", new Vector3(0f, 0f, 10f));
			structure("turret01", new Vector3(30f, 0f, 0f));
			Vector3 onExtractor = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
			Vector3 offExtractor = new Vector3(0f, 0f, 0f);
			try
			{
				TutorialSequences.SequenceTemplate sequence = TutorialSequences.SequenceTemplate.parse("test", new Dictionary<string, object>
				{
					{ "Actions", new List<object>
						{
							step("WaitForClickOnObject", "Object", "extractor01"),
							step("WaitForCount", "Template", "turret01", "Count", 2),
							step("WaitForCombatEnd"),
						}
					},
				});
				bool complete = false;
				tutorial.TutorialExecuter executer = sequence.execute();
				executer.OnComplete = () => complete = true;

				// The first step takes the input: only a tap on the extractor moves the sequence on.
				EngineHost.RunFrames(5);
				Assert.Equal("world.tutorial.TutorialObjectClick\n", layers.debugString());
				tap(offExtractor);
				EngineHost.RunFrames(5);
				Assert.Equal("world.tutorial.TutorialObjectClick\n", layers.debugString());
				tap(onExtractor);
				Assert.Equal("combat.Idle\n", layers.debugString());

				// One turret of the two: the count holds the sequence, and the battle's end is not
				// listened for yet.
				EngineHost.RunFrames(60);
				Assert.Null(combat.CombatDispatcher.instance.OnCombatComplete);
				Assert.False(complete);

				structure("turret01", new Vector3(-30f, 0f, 0f));
				Assert.True(RunUntil(() => combat.CombatDispatcher.instance.OnCombatComplete != null, 60));
				EngineHost.RunFrames(5);
				Assert.False(complete);
				Assert.NotNull(Tutorial.CurrentTutorialExecuter);

				// The battle ends: the last step is done and the sequence with it.
				combat.CombatDispatcher.instance.OnCombatComplete();
				Assert.True(RunUntil(() => complete, 5));
				Assert.Null(Tutorial.CurrentTutorialExecuter);
				Assert.Null(combat.CombatDispatcher.instance.OnCombatComplete);
			}
			finally
			{
				layers.dispose();
				ObjectManager.instance.deinit();
				WorldInput.Dispose();
			}
		}
	}
}
