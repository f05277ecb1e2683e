/*
 * Runs one tutorial sequence template from a GameObject, advancing it each frame. Start registers
 * the object, subscribes to kill and combat-end events and initialises the template. OnDestroy
 * undoes this, restores hints, clears objectives and grid tutorial data, and fires OnComplete.
 */
using Engine.audio;
using UnityEngine;

using settings;

namespace tutorial {
	
	public class TutorialExecuter : MonoBehaviour {

		public const string SET_HINT = "TutorialExecuterSetHint";

		public TutorialSequences.SequenceTemplate Template;

		public delegate void OnEvent();
		public OnEvent OnComplete;

		private void Start() {
			Tutorial.CurrentTutorialExecuter = gameObject;
			UI.UIDispatcher.Instance.OnKillTutorial += onKillTutorial;
			Template.init();
			if (Template.HideHints && combat.Hints.Instance != null) {
				combat.Hints.Instance.show(false);
			}
			// Unless the template asks to end with the scene, the executer survives scene loads.
			if (!Template.DisposeOnSceneExit) {
				DontDestroyOnLoad(gameObject);
			}
			if (Template.DisposeOnCombatEnd) {
				combat.CombatDispatcher.instance.OnCombatComplete += onCombatComplete;
			}
		}

		private void OnDestroy() {
			if (Tutorial.CurrentTutorialExecuter == gameObject) {
				Tutorial.CurrentTutorialExecuter = null;
			}

			UI.UIDispatcher.Instance.OnKillTutorial -= onKillTutorial;
			if (!Template.NoShowHintsOnExit && combat.Hints.Instance != null) {
				combat.Hints.Instance.show(true);
			}

			combat.CombatDispatcher.instance.OnCombatComplete -= onCombatComplete;
			Objectives.Dispose();
			BuildGrid.SetTutorialData(null, null);

			if (OnComplete != null) {
				OnComplete();
			}
		}

		private void Update() {
			float delta = Time.deltaTime;
			// A zero delta while not paused is treated as loading, and a 60 fps step keeps the
			// sequence moving.
			if (delta == 0 && !Engine.ProcessManager.Paused) { // if not paused it means loading
				delta = (1f / 60);
			}
			// A finished template is disposed, but the GameObject itself is not destroyed here.
			if (Template.update(delta)) {
				Template.dispose();
			}
		}

		private void onCombatComplete() {
			Template.dispose();
			Destroy(gameObject);
		}

		private void onKillTutorial(object data) {
			// Only a kill request carrying this template's Id tears it down.
			if (data.Equals(Template.Id)) {
				Template.deinit();
				Destroy(gameObject);
			}
		}

	}
}
