/*
 * Fades and slides a child panel in step with the sandbox camera. Start subscribes to the
 * dispatcher's zoom events and disables the child TweenAlpha and TweenPosition so they stay idle.
 * A zoom-in then plays both tweens forward, and a zoom-out plays them in reverse.
 */
using UnityEngine;
using zonewar;

public class ZoneWarSandboxAllyList : MonoBehaviour
{
	
	
	TweenAlpha m_tweenAlpha;
	TweenPosition m_tweenPosition;
	
	void Start ()
	{
		
		ZoneWarSandboxDispatcher.Instance.OnCameraZoomInStart	+= OnCameraZoomInStart;
		ZoneWarSandboxDispatcher.Instance.OnCameraZoomOutStart	+= OnCameraZoomOutStart;
		ZoneWarSandboxDispatcher.Instance.OnSectorSelected 		+= OnSectorSelected;
		
		m_tweenAlpha = GetComponentInChildren<TweenAlpha>();
		m_tweenAlpha.enabled = false;
		
		m_tweenPosition = GetComponentInChildren<TweenPosition>();
		m_tweenPosition.enabled = false;
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
	
	void OnSectorSelected( int sectorID )
	{
	}
	
	void OnCameraZoomOutStart()
	{
		
			
		m_tweenAlpha.PlayReverse();
		m_tweenPosition.PlayReverse();
		
	}
	
	void OnCameraZoomInStart()
	{
		
		
		m_tweenAlpha.PlayForward();
		m_tweenPosition.PlayForward();
		
	}
}
