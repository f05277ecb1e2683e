/*
 * A tweener that exposes its progress as a value between from and to and forwards each update and
 * level load to callbacks.
 */
using UnityEngine;

namespace Engine.audio
{
	internal class SimpleTweenHelper : UITweener {
		public delegate void Callback();
		public Callback OnTweenUpdate = null;
		public Callback OnLevelLoaded = null;
		
		public float Value {
			get;
			set;
		}

		[Range(0.0f, 1.0f)]
		public float from = 0.0f;

		[Range(0.0f, 1.0f)]
		public float to = 1.0f;
		
		protected override void OnUpdate(float factor, bool isFinished) {
			// Tweening from 1 to 0 at factor 0.25 gives 0.75.
			Value = from * (1 - factor) + to * factor;
			
			if(OnTweenUpdate != null)
				OnTweenUpdate();
		}
		
		public void OnLevelWasLoaded() {
			if(OnLevelLoaded != null) {
				OnLevelLoaded();
			}
		}
	}
}
