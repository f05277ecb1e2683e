// Stand-in for the NGUI UI library: the base of the tweens. An enabled tween moves its factor from 0
// to 1 (or back when reversed) over its duration and samples it each frame; at the end it disables itself.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public float duration = 1f;
	float mFactor;
	float mDirection = 1f;

	public float tweenFactor
	{
		get { return mFactor; }
		set { mFactor = Mathf.Clamp01(value); }
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	public void Play(bool forward)
	{
		mDirection = forward ? 1f : -1f;
		enabled = true;
	}

	protected virtual void Update()
	{
		mFactor = duration > 0f ? Mathf.Clamp01(mFactor + mDirection * Time.deltaTime / duration) : (mDirection > 0f ? 1f : 0f);
		bool finished = mDirection > 0f ? mFactor >= 1f : mFactor <= 0f;
		OnUpdate(mFactor, finished);
		if (finished)
		{
			enabled = false;
		}
	}

	protected abstract void OnUpdate(float factor, bool isFinished);
}
