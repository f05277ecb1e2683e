/*
 * Tests for the intro sequence and the layer stack, plus a shared base that gives engine-driven
 * tests a clean engine and helpers to step frames and capture console output. Tests that use the
 * engine derive from EngineTest, which resets it in both the constructor and Dispose. Parallel
 * test runs are switched off for the whole assembly because that engine state and Console.Out are
 * shared by the process. IntroControllerTests drives a controller frame by frame through two timed
 * intros and a receiver that logs completion into one shared list. LayerManagerTests uses a
 * recording layer to check which layer is enabled and the order of init, update and deinit when
 * layers are added or removed, including from inside an update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	// The engine stand-in's state is global: each test starts from an empty engine.
	public abstract class EngineTest : IDisposable
	{
		protected EngineTest()
		{
			EngineHost.Reset();
		}

		public void Dispose()
		{
			// Resetting after the test as well leaves nothing behind for the next test class,
			// whether or not that class resets the engine itself.
			EngineHost.Reset();
		}

		// Runs frames until the condition holds, at most the given count; tells whether it held.
		protected static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			// The condition is checked before each frame, so a condition that already holds runs
			// no frames; with maxFrames 40, at most 40 frames run.
			for (int i = 0; i < maxFrames && !condition(); i++)
			{
				EngineHost.RunFrame();
			}
			// Checked again after the loop, so a condition that came true on the very last frame
			// still counts as success.
			return condition();
		}

		/// <summary>
		/// Console.Out is redirected only while the action runs; the finally restores the previous
		/// writer even if the action throws, and then the exception propagates and no text is
		/// returned.
		/// </summary>
		protected static string CaptureOutput(System.Action action)
		{
			TextWriter previous = Console.Out;
			StringWriter writer = new StringWriter();
			Console.SetOut(writer);
			try
			{
				action();
			}
			finally
			{
				Console.SetOut(previous);
			}
			return writer.ToString();
		}
	}

	public class IntroControllerTests : EngineTest
	{
		/// <summary>
		/// Intro that ends itself after Length seconds of game time, logging its start and its end.
		/// </summary>
		class TimedIntro : loading.Intro
		{
			public float Length;
			public List<string> Log;
			/// <summary>
			/// A negative value means not playing: Update does nothing until Play sets a countdown.
			/// </summary>
			float m_left = -1f;

			public override void Play(System.Action finishedCallback)
			{
				base.Play(finishedCallback);
				Log.Add("play " + name);
				m_left = Length;
			}

			void Update()
			{
				// Each frame's delta is taken off the countdown, and the intro ends once it drops
				// below zero; m_left then stays negative, so Finished is called only once.
				if (m_left >= 0f && (m_left -= Time.deltaTime) < 0f)
				{
					Log.Add("end " + name);
					Finished();
				}
			}
		}

		/// <summary>
		/// Sits on the same object as the controller and logs "complete" when
		/// OnLogoControllerComplete is called there; the test expects this to be the last entry.
		/// </summary>
		class Receiver : MonoBehaviour
		{
			public List<string> Log;

			void OnLogoControllerComplete()
			{
				Log.Add("complete");
			}
		}

		[Fact]
		public void PlaysIntrosInOrderHidingEachFinishedOneThenReportsCompletion()
		{
			List<string> log = new List<string>();
			GameObject instance = new GameObject("Instance");
			instance.AddComponent<Receiver>().Log = log;
			TimedIntro first = new GameObject("First").AddComponent<TimedIntro>();
			TimedIntro second = new GameObject("Second").AddComponent<TimedIntro>();
			first.Length = 0.5f;
			second.Length = 0.3f;
			// Both intros and the receiver write to one list, so the test can check the order of
			// all events together.
			first.Log = second.Log = log;
			// Intros are added only after the component exists, so the test relies on the
			// controller starting the sequence in a later frame rather than during AddComponent.
			loading.IntroController controller = instance.AddComponent<loading.IntroController>();
			controller.Intros.Add(first);
			controller.Intros.Add(second);

			// The second intro plays only after the first has ended, so at this point the first
			// must be inactive and the second active.
			Assert.True(RunUntil(() => log.Contains("play Second"), 40));
			Assert.False(first.gameObject.activeSelf);
			Assert.True(second.gameObject.activeSelf);
			Assert.True(RunUntil(() => log.Contains("complete"), 40));
			// The exact sequence shows that each intro ends before the next one plays, and that
			// completion is reported only after the last.
			Assert.Equal(new[] { "play First", "end First", "play Second", "end Second", "complete" }, log);
			// Finished intros are taken out of the list, so it is empty at the end.
			Assert.Empty(controller.Intros);
		}
	}

	public class LayerManagerTests
	{
		/// <summary>
		/// Layer that logs init, update and deinit and keeps enable and disable in a flag, so tests
		/// can see what the manager calls and in which order.
		/// </summary>
		class RecordingLayer : Engine.Layer
		{
			public readonly string Name;
			public readonly List<string> Log;
			public bool Enabled;
			public bool DoneAfterInit;
			/// <summary>
			/// Optional hook run on each update, used to change the stack from inside the manager's
			/// own update.
			/// </summary>
			public System.Action OnUpdate;

			public RecordingLayer(string name, List<string> log)
			{
				Name = name;
				Log = log;
			}

			public override void init()
			{
				Log.Add("init " + Name);
				// Setting Done here lets a test make a layer finish before it is ever pushed.
				Done = DoneAfterInit;
			}

			public override void enable()
			{
				Enabled = true;
			}

			public override void disable()
			{
				Enabled = false;
			}

			public override void update(float time)
			{
				Log.Add("update " + Name);
				if (OnUpdate != null)
				{
					OnUpdate();
				}
			}

			public override void deinit()
			{
				Log.Add("deinit " + Name);
				base.deinit();
			}
		}

		[Fact]
		public void OnlyTheTopLayerIsEnabledAndRemovingItReEnablesTheOneBelow()
		{
			List<string> log = new List<string>();
			Engine.LayerManager manager = new Engine.LayerManager();
			RecordingLayer bottom = new RecordingLayer("bottom", log);
			RecordingLayer top = new RecordingLayer("top", log);
			manager.addLayer(bottom);
			manager.addLayer(top);
			// Adding a layer disables the one below it, so only the top layer is enabled.
			Assert.False(bottom.Enabled);
			Assert.True(top.Enabled);

			manager.removeLayer(top);
			Assert.True(bottom.Enabled);
			// This class sets Done only in init, and there it was false, so the true value comes
			// from the removal.
			Assert.True(top.Done);
			// The test counts debugString's non-empty lines as the stack size: one layer is left.
			Assert.Single(manager.debugString().Split('\n', StringSplitOptions.RemoveEmptyEntries));
		}

		[Fact]
		public void AddsAndRemovesMadeDuringUpdateAreQueuedAndRemovalsRunFirst()
		{
			List<string> log = new List<string>();
			Engine.LayerManager manager = new Engine.LayerManager();
			RecordingLayer first = new RecordingLayer("first", log);
			RecordingLayer added = new RecordingLayer("added", log);
			manager.addLayer(first);
			// Both changes are requested while the manager is inside update.
			first.OnUpdate = () =>
			{
				manager.addLayer(added);
				manager.removeLayer(first);
				log.Add("queued");
			};

			manager.update(0.1f);

			// Both changes take effect only after the hook returns ("queued" is logged first), and
			// the removal runs before the add even though it was requested second.
			Assert.Equal(new[] { "init first", "update first", "queued", "deinit first", "init added" }, log);
			Assert.True(added.Enabled);
			Assert.False(first.Enabled);
			Assert.Single(manager.debugString().Split('\n', StringSplitOptions.RemoveEmptyEntries));
		}

		[Fact]
		public void ALayerDoneAfterInitIsNeverPushed()
		{
			List<string> log = new List<string>();
			Engine.LayerManager manager = new Engine.LayerManager();
			RecordingLayer bottom = new RecordingLayer("bottom", log);
			RecordingLayer done = new RecordingLayer("done", log) { DoneAfterInit = true };
			manager.addLayer(bottom);
			manager.addLayer(done);

			// A layer that is done straight after init is never enabled or updated, while the
			// layer below it keeps getting updates.
			Assert.False(done.Enabled);
			manager.update(0.1f);
			Assert.DoesNotContain("update done", log);
			Assert.Contains("update bottom", log);
		}
	}
}
