/*
 * Muffles a channel by tweening a low-pass filter's cutoff. dampen adds the filter and a
 * SimpleTweenHelper to the channel's GameObject if they are absent and tweens from 1 to 0 over 0.6
 * s. undampen tweens back over 0.4 s, and when that finishes clear destroys both components and
 * resets the state. The helper reports each tween step and each level load back here, and a level
 * load can trigger undampen.
 */
using System;
using UnityEngine;

namespace Engine.audio
{
	public class DampenedChannel : Channel
	{
		private const float DAMPEN_SPEED_SEC = 0.6f;
		private const float UNDAMPEN_SPEED_SEC = 0.4f;
		private const int MIN_FREQ = 800;
		private const int START_FREQ = 5000;
		
		private DampenState m_state;
		private int m_targetFreq;
		private float m_dampenSpeed;
		private bool m_undampenOnLevelLoad;
		
		SimpleTweenHelper m_dampeningHelper;
		AudioLowPassFilter m_filter;
		
		public DampenedChannel(){}
		
		public void dampen(bool undampenOnLevelLoad)
		{
			// we're already dampening or we don't have a gameobject
			if ( m_state == DampenState.Dampen || GameObj == null )
			{
				return;
			}
			
			m_state = DampenState.Dampen;

			
			// Only remove the low pass Cutoff as much as we want
			m_filter = getLowPassFilter();
			m_dampeningHelper = getDampeningHelper();
			
			m_undampenOnLevelLoad = undampenOnLevelLoad;

			// A dampen issued during an undampen removes the pending clear, so the filter is not
			// stripped when this tween ends.
			EventDelegate.Remove(m_dampeningHelper.onFinished, clear);
			
			m_dampeningHelper.duration = DAMPEN_SPEED_SEC;
			m_dampeningHelper.ResetToBeginning();
			m_dampeningHelper.from = 1.0f;
			m_dampeningHelper.to = 0.0f;
			m_dampeningHelper.PlayForward();
		}
		
		public void undampen()
		{
			// we're not dampening or we don't have a gameobject
			if ( m_state != DampenState.Dampen || GameObj == null )
			{
				return;
			}
			
			// Reached only from the Dampen state, so a second undampen call during the tween
			// returns early.
			m_state = DampenState.Undampen;

			// We're back to full volume, so remove the now superfluous components
			m_filter = getLowPassFilter();
			m_dampeningHelper = getDampeningHelper();
			// clear runs once this tween finishes, returning the channel to state Clear.
			EventDelegate.Add(m_dampeningHelper.onFinished, clear);

			m_dampeningHelper.duration = UNDAMPEN_SPEED_SEC;
			m_dampeningHelper.ResetToBeginning();
			m_dampeningHelper.from = 0.0f;
			m_dampeningHelper.to = 1.0f;
			m_dampeningHelper.PlayForward();
		}

		#region Private Methods
		/// <summary>
		/// Maps the tween value to a cutoff: 1 gives 5000 Hz, 0 gives 800 Hz and 0.5 gives 2900 Hz.
		/// </summary>
		private void onTweenUpdate()
		{
			// This should smoothly move from halfway down to all the way down
			m_filter.cutoffFrequency = MIN_FREQ + m_dampeningHelper.Value*(START_FREQ - MIN_FREQ);
		}
		
		private void onLevelLoaded()
		{
			// Undampen on level load
			if(m_undampenOnLevelLoad)
			{
				undampen();
			}
		}
		
		private AnimationCurve getAnimationCurve(){
			// A linear curve, so the tween factor equals the elapsed fraction.
			return new AnimationCurve(new Keyframe[2] { new Keyframe(0f, 0f), new Keyframe(1f, 1f) });
		}
		
		private AudioLowPassFilter getLowPassFilter()
		{
			AudioLowPassFilter comp = GameObj.GetComponent<AudioLowPassFilter>();
			if ( comp != null )
				return comp;
			
			return GameObj.AddComponent<AudioLowPassFilter>();
		}

		private SimpleTweenHelper getDampeningHelper()
		{
			// Callbacks are wired only when the helper is created, so a reused helper keeps the
			// ones it already has.
			SimpleTweenHelper comp = GameObj.GetComponent<SimpleTweenHelper>();
			if ( comp != null )
				return comp;
			
			comp = GameObj.AddComponent<SimpleTweenHelper>();
			comp.ignoreTimeScale = false;
			comp.animationCurve = getAnimationCurve();
			comp.OnTweenUpdate = onTweenUpdate;
			comp.OnLevelLoaded = onLevelLoaded;
			return comp;
		}

		private void clear()
		{
			// Destroys every filter and helper on the object, not just the cached ones.
			AudioLowPassFilter[] filters = GameObj.GetComponents<AudioLowPassFilter>();
			SimpleTweenHelper[] helpers = GameObj.GetComponents<SimpleTweenHelper>();
			
			foreach( AudioLowPassFilter filter in filters )
				UnityEngine.Object.Destroy(filter);
			
			foreach( SimpleTweenHelper helper in helpers )
				UnityEngine.Object.Destroy(helper);
			
			m_filter = null;
			m_dampeningHelper = null;
			
			m_state = DampenState.Clear;
		}
		#endregion
		
		#region Helper Enums
		private enum DampenState {
			Clear,
			Dampen,
			Undampen
		}
		#endregion
	}
}
