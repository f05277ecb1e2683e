/*
 * Shows the rate-the-game prompt over a blurred backdrop with the HUD hidden. It passes the prompt
 * object to a RateGameHandler. When the handler reports a choice, the controller tracks it,
 * forwards it to the listener and closes. Closing turns the HUD back on, disposes the blur, calls
 * the optional closed callback and destroys the prompt one second later.
 */
using System;
using UnityEngine;
using utils;

namespace world.ui
{
	public class RateGameController : MonoBehaviour
	{
		public enum RatingResult
		{
			DontShowAgain,
			GiveFeedback,
			GoStoreRate,
			Later
		}
		
		public RateGameController.onRatingResult onResult;
		public delegate void onRatingResult(RatingResult result);
		
		private Action m_onPopupClosed;
	
		private RateGameHandler m_currentHandler;
		private GameObject m_blurredBackground;

		public static void Create( RateGameController.onRatingResult resultListener, Action onPopupClosed = null )  
		{
			GameObject go = NGUIUtils.Create( "UI/Game/ReviewPrompt", 1 );
			RateGameController controller = go.AddComponent<RateGameController>();
			
			controller.onResult += resultListener;
			controller.m_onPopupClosed = onPopupClosed;
			
			// Logs a tracking event each time the prompt is created.
			Platform.FlareTracking.track_event( "rate_app_shown" );
		}

		protected void Awake()
		{
			NGUIUtils.HUD.SetActive( false );
			
			// The blur gets no target and covers both the main camera and the UI camera.
			this.m_blurredBackground = UI.BlurredBackBufferDeferred.Create( null );
			
			UI.BlurredBackBufferDeferred blurrer = this.m_blurredBackground.GetComponent<UI.BlurredBackBufferDeferred>();
			
			blurrer.AddCamera( Camera.main );
			blurrer.AddCamera( NGUIUtils.UiCam );
		}
		
		protected void Start()
		{
			RateGameHandler handler = new RateGameHandler();
			handler.Init( this.gameObject );
			handler.onResult += onHandlerCallback;
		}
		
		private void onBackButton( object data )
		{
			close();
		}
		
		private void onHandlerCallback( RatingResult result )
		{
			// The event name ends with the enum member, for example "rate_app_result_Later".
			Platform.FlareTracking.track_event( "rate_app_result_" + result.ToString() );
			
			if( onResult != null )
			{
				onResult( result );
			}
			
			close();
		}
		
		protected void close()
		{
			NGUIUtils.HUD.SetActive( true );
			if ( this.m_blurredBackground != null )
			{
				UI.BlurredBackBufferDeferred.Dispose( this.m_blurredBackground );
				this.m_blurredBackground = null;
			}
			
			if ( m_onPopupClosed != null )
			{
				m_onPopupClosed();
			}
			
			// The one-second delay lets the prompt object stay in the scene briefly after closing.
			Destroy( gameObject, 1f );
		}
	}
}
