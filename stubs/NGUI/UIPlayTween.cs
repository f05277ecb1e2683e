// Stand-in for the NGUI UI library: UIPlayTween plays the tweens of its target (its own object when
// none is set) and runs onFinished when they are all done; UIPlaySound plays its clip on a click.
using System.Collections.Generic;
using UnityEngine;

public class UIPlayTween : MonoBehaviour
{
	public GameObject tweenTarget;
	public bool includeChildren;
	public bool resetOnPlay;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	int mActive;

	public void Play(bool forward)
	{
		GameObject go = tweenTarget != null ? tweenTarget : gameObject;
		UITweener[] tweens = includeChildren ? go.GetComponentsInChildren<UITweener>() : go.GetComponents<UITweener>();
		mActive = tweens.Length;
		if (mActive == 0)
		{
			EventDelegate.Execute(onFinished);
			return;
		}
		foreach (UITweener tw in tweens)
		{
			if (resetOnPlay)
			{
				tw.Play(forward);
				tw.ResetToBeginning();
			}
			tw.Play(forward);
			EventDelegate done = null;
			done = new EventDelegate(() =>
			{
				tw.RemoveOnFinished(done);
				if (--mActive == 0)
				{
					EventDelegate.Execute(onFinished);
				}
			});
			tw.AddOnFinished(done);
		}
	}

	void OnClick()
	{
		if (enabled)
		{
			Play(true);
		}
	}
}

public class UIPlaySound : MonoBehaviour
{
	public AudioClip audioClip;
	public float volume = 1f;

	void OnClick()
	{
		if (enabled && audioClip != null)
		{
			NGUITools.PlaySound(audioClip, volume);
		}
	}
}
