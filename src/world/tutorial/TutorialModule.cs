/*
 * Subscribes an empty onStopPulsing handler to TutorialManager.OnStopPulsing from Start until
 * OnDestroy.
 */
using UnityEngine;
using Engine;
using utils;
using UI;
using settings;

namespace world.tutorial
{
	public class TutorialModule : MonoBehaviour
	{
		public TutorialModule()
		{
		}

		#region MonoBehavior Methods

		private void Start()
		{
			TutorialManager.OnStopPulsing += onStopPulsing;
		}

		private void OnDestroy()
		{
			// This stops the static delegate from keeping this component referenced.
			TutorialManager.OnStopPulsing -= onStopPulsing;
		}

		#endregion
		
		#region Tutorial Methods
		private void onStopPulsing(object data)
		{
		}
		#endregion
	}
}
