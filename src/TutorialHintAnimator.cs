/*
 * Plays all Clips together on an Animation component added in Start, each clip on its own layer
 * and advanced by unscaled time.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialHintAnimator : MonoBehaviour
{
	public List<AnimationClip> Clips;
	
	private void Start()
	{
		m_anim = gameObject.AddComponent<Animation>();
		int index = 0;
		foreach( AnimationClip clip in Clips )
		{
			m_anim.AddClip(clip, clip.name);
			m_anim[clip.name].layer = index++;
		}
	}
	
	private Animation m_anim;
	
	private void Update()
	{
		foreach( AnimationClip clip in Clips )
		{
			// Unscaled time keeps the clips moving even when Time.timeScale is zero.
			m_anim[clip.name].time += Time.unscaledDeltaTime;
			m_anim.Play(clip.name);
		}
	}
}
