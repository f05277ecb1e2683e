// Stand-in for the NGUI UI library: the base of the tweens. An enabled tween waits its delay, then moves
// its factor from 0 to 1 (or back when reversed) over its duration and samples it, shaped by its curve,
// each frame; at the end it runs its onFinished list and disables itself.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut
	}

	public Method method = Method.Linear;
	public float duration = 1f;
	public float delay;
	public bool ignoreTimeScale = true;
	public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	float mFactor;
	float mDirection = 1f;
	float mWaited;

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

	// Back to the start of the current direction, with its delay to wait again.
	public void ResetToBeginning()
	{
		mFactor = mDirection > 0f ? 0f : 1f;
		mWaited = 0f;
		OnUpdate(animationCurve.Evaluate(shaped(mFactor)), false);
	}

	public void AddOnFinished(EventDelegate del)
	{
		onFinished.Add(del);
	}

	public void RemoveOnFinished(EventDelegate del)
	{
		onFinished.Remove(del);
	}

	protected virtual void Update()
	{
		if (mWaited < delay)
		{
			mWaited += Time.deltaTime;
			return;
		}
		mFactor = duration > 0f ? Mathf.Clamp01(mFactor + mDirection * Time.deltaTime / duration) : (mDirection > 0f ? 1f : 0f);
		bool finished = mDirection > 0f ? mFactor >= 1f : mFactor <= 0f;
		OnUpdate(animationCurve.Evaluate(shaped(mFactor)), finished);
		if (finished)
		{
			mWaited = 0f;
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
	}

	// The factor shaped by the method, as NGUI eases it.
	float shaped(float factor)
	{
		switch (method)
		{
			case Method.EaseIn:
				return 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - factor));
			case Method.EaseOut:
				return Mathf.Sin(0.5f * Mathf.PI * factor);
			case Method.EaseInOut:
				return factor - Mathf.Sin(factor * 2f * Mathf.PI) / (2f * Mathf.PI);
		}
		return factor;
	}

	protected abstract void OnUpdate(float factor, bool isFinished);
}
