/*
 * Shows a modal dialog for the resources the home player lacks. If the player holds enough of the
 * third resource slot, the dialog offers to convert it into the missing amounts. Otherwise it
 * leads to the in-app purchase screen. A static Create works out the missing amounts and stores
 * them with the callbacks on a new component. Start then builds the blurred backdrop, wires the
 * buttons, picks one of three layouts and takes over the back handler. Every closing path destroys
 * the screen object, and OnDestroy then restores the back handler, disposes the blur and reports
 * m_result and the caller's data to OnClosed.
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;
using utils;

namespace world.ui
{
	public class PurchaseResourcesController :
		MonoBehaviour
	{
		/// <summary>
		/// Receives the dialog's outcome together with the data object that was passed to Create.
		/// </summary>
		public delegate void OnEvent( PurchaseResourcesController.EResult result, object data );
		
		/// <summary>
		/// Context tags a caller passes to Create; a successful conversion forwards the tag
		/// unchanged to rpc.Player.buy_resources.
		/// </summary>
		public const string CONTEXT_META_ATTACK = "metaAttack";
		public const string CONTEXT_META_SCOUT = "metaScout";
		public const string CONTEXT_RENAME = "rename";
		public const string CONTEXT_LOADOUT = "loadout";
		public const string CONTEXT_RIG_MARKET = "rigMarket";
		public const string CONTEXT_RIG_REPAIR = "rigRepair";
		public const string CONTEXT_RIG_UPGRADE = "rigUpgrade";
		public const string CONTEXT_BUILD_MENU = "buildMenu";
		public const string CONTEXT_SUPPORT_POWER_BUY = "powerBuy";
		public const string CONTEXT_SUPPORT_POWER_UPGRADE = "powerUpgrade";
		public const string CONTEXT_SLOT_UPGRADE = "componentSlotUpgrade";
		public const string CONTEXT_STRUCTURE_UPGRADE = "structureUpgrade";
		public const string CONTEXT_STRUCTURE_INSTANT_UPGRADE = "structureInstantUpgrade";
		public const string CONTEXT_COMMAND_RANK_UPGRADE = "commandRankUpgrade";
		public const string CONTEXT_META_CLAIM_TIMER = "metaClaimTimer";
		public const string CONTEXT_META_COOLDOWN_TIMER = "metaCooldownTimer";
		public const string CONTEXT_META_OPERATION_TIMER = "metaOperationTimer";
		public const string CONTEXT_META_START_OPERATION = "metaOperationStart";
		public const string CONTEXT_META_OPERATION_UPGRADE_TIMER = "metaOperationUpgrade";
		public const string CONTEXT_META_BLACK_MARKET_UNLOCK = "metaBlackMarketUnlock";
		public const string CONTEXT_META_BLACK_MARKET_COOLDOWN_TIMER = "metaBlackMarketCooldownTimer";
		public const string CONTEXT_BLACK_MARKET = "metaBlackMarketStore";
		public const string CONTEXT_ALLIANCE_CREATE = "allianceCreate";
		public const string CONTEXT_PROMO_ITEM = "promoItem";
		public const string CONTEXT_MECH_SELL = "mechSell";
		
		/// <summary>
		/// Outcome handed to OnClosed; it stays None when the dialog is closed without a successful
		/// conversion.
		/// </summary>
		public enum EResult
		{
			None,
			
			Success,
			Store,
		}
		
		private class PurchaseInfo
		{
			public int[] Resources;
			public object Data;
			public string Context;
		}

		private List<GameObject> m_displayObjects;
		private List<Camera> m_additionalCameras;
		private List<GameObject> m_disabledObjects;

		/// <summary>
		/// Holds only the missing amount per slot, not the totals the caller asked for.
		/// </summary>
		private int[] m_resources;
		private GameObject MainScreen;
		private GameObject m_target;
		private GameObject m_blurredBackBuffer;
		
		private PurchaseResourcesController.OnEvent OnClosed;
		/// <summary>
		/// Fires from the in-app purchase callback, after this dialog has already closed and
		/// OnClosed has run.
		/// </summary>
		private PurchaseResourcesController.OnEvent OnClosedAfterInfluenceBought;
		private string m_locale;
		/// <summary>
		/// Create sets it from the requested array; Start overwrites it in its first and last
		/// layouts.
		/// </summary>
		private bool m_buyingResources = true;
		private int m_cost;
		private EResult m_result;
		private object m_data;
		private string m_context;
		/// <summary>
		/// Seconds left before the main button responds; Update counts it down, so clicks in the
		/// first 0.5 s are ignored.
		/// </summary>
		private float m_clickTimeout;
		/// <summary>
		/// Set when the missing resources need none of the third slot but the player cannot pay the
		/// conversion price.
		/// </summary>
		private bool m_cantAffordResourceAsInfluence;
		
		/// <summary>
		/// Back handler that was active before this dialog; OnDestroy puts it back.
		/// </summary>
		private ProcessManager.Callback m_onBackFurther;
		private GameObject m_navigationUI;
		
		/// <summary>
		/// The purchase screen for resources that the player lacks, with no context or target.
		/// </summary>
		public static void Create(int[] resources, string locale, PurchaseResourcesController.OnEvent onClosed = null, object data = null)
		{
			// Forwards with no context and no target.
			Create(resources, locale, onClosed, data, null, null);
		}

		public static void Create( 
			int[] resources,
		    string locale, 
			PurchaseResourcesController.OnEvent onClosed,
			object data, 
			string context,
			GameObject target = null,
			PurchaseResourcesController.OnEvent onClosedAfterInfluenceBought = null)
		{
			// Uses a z offset of -100 and no extra cameras or disabled objects.
			PurchaseResourcesController.Create(resources, locale, onClosed, data, context, target, null, null, -100, onClosedAfterInfluenceBought);
		}
		
		public static void Create( 
			int[] resources,
			string locale, 
			PurchaseResourcesController.OnEvent onClosed,
			object data, 
			string context,
			GameObject target,
			List<Camera> additionalCameras,
			PurchaseResourcesController.OnEvent onClosedAfterInfluenceBought = null)
		{
			PurchaseResourcesController.Create(resources, locale, onClosed, data, context, target, additionalCameras, null, -100, onClosedAfterInfluenceBought);
		}
		
		public static void Create( 
			int[] resources,
			string locale, 
			PurchaseResourcesController.OnEvent onClosed,
			object data, 
			string context,
			GameObject target,
			List<Camera> additionalCameras,
			List<GameObject> disabledObjects,
			float zOffset,
			PurchaseResourcesController.OnEvent onClosedAfterInfluenceBought = null)
		{
			// The dialog shows and charges only what the player lacks, not the full request.
			int[] missing = Player.getPlayer( UserSerialization.ELocation.Home ).getMissingResources( resources );
			int cash = settings.Settings.getPremiumAmountForResources( missing );
			
			GameObject go = NGUIUtils.Create( "UI/Game/Purchase", 1 );
			
			go.layer = NGUIUtils.LAYER_FOREGROUND;
			go.transform.localPosition = new Vector3( 0, 0, zOffset );
			
			PurchaseResourcesController controller = go.AddComponent<PurchaseResourcesController>();
			
			controller.MainScreen = go;
			controller.OnClosed = onClosed;
			controller.OnClosedAfterInfluenceBought = onClosedAfterInfluenceBought;
			controller.m_resources = missing;
			controller.m_locale = locale;
			controller.m_data = data;
			controller.m_clickTimeout = 0.5f;
			controller.m_context = context;
			controller.m_target = target;
			controller.m_additionalCameras = additionalCameras;
			// Checks the requested amounts, not the missing ones; a request with nothing in the
			// third slot starts as a conversion.
			controller.m_buyingResources = resources[ 2 ] == 0;
			controller.m_disabledObjects = disabledObjects;
			
			// Runs when the dialog is created, before the Start method of the new component.
			NGUIUtils.setTarget( go, go );
		}

		private void Start()
		{
			// Passes Camera.main only when no MechBayController instance exists; otherwise it
			// passes null.
			this.m_blurredBackBuffer = UI.BlurredBackBufferDeferred.Create( this.m_target, null == world.ui.mechbay.MechBayController.Instance ? Camera.main : null );
			UI.BlurredBackBufferDeferred blurrer = this.m_blurredBackBuffer.GetComponent<UI.BlurredBackBufferDeferred>();
			blurrer.UseShared = false;
			blurrer.AddCamera( this.m_additionalCameras );
			blurrer.Parent = gameObject.transform;
			blurrer.Depth = 0;
			blurrer.AddToDisabledList( this.m_disabledObjects );
			// If the navigation overlay exists, it stays hidden while the dialog is open.
			this.m_navigationUI = GameObject.Find( "NavigationOverlay" );
			
			if ( null != this.m_navigationUI)
			{
				blurrer.AddToDisabledList( this.m_navigationUI );
			}
			
			UIPanel panel = gameObject.GetComponent<UIPanel>();
			panel.SetAnchor( NGUIUtils.UiCam.transform );
			useGUILayout = false;
			
			UnityUtils.convertStrings( MainScreen );
			
			NGUIUtils.setClick( MainScreen, "Button", new EventDelegate.Callback( onPurchase ) );
			NGUIUtils.setClick( MainScreen, "Button Close", new EventDelegate.Callback( onClose ) );
			
			// Price in the third slot for the missing amounts; for example, missing {500, 0, 0}
			// gives the conversion price of 500 units of the first slot.
			m_cost = settings.Settings.getPremiumAmountForResources( m_resources );

			NGUIUtils.setLabel( MainScreen, "Label Header", Localizer.lookup( "ui", "purchaseResources_title", getSubs( m_resources ) ) );
			
			Player home = Player.getPlayer( UserSerialization.ELocation.Home );
			
			// {0, 0, m_cost} tests whether the player can pay the conversion price.
			int[] resTemp = new int[ 3];
			
			resTemp[ 2] = m_cost;
			// Conversion is possible: nothing of the third slot is missing and the player can
			// afford the price.
			if ( m_resources[2] == 0 && home.canBuy( resTemp ) == Player.EBuyResult.Success )
			{
				m_buyingResources = true;
				string cost = Localizer.formatNumber( m_cost );
				NGUIUtils.setLabel( MainScreen, "Label", cost );
				NGUIUtils.setLabel( MainScreen, "Label Body", Localizer.lookup( m_locale, Localizer.sub( "value", cost ) ) );
				
				createDisplayObject();
			}
			else if( m_resources[2] == 0 && home.canBuy( resTemp ) == Player.EBuyResult.NoCash )
			{
				m_cantAffordResourceAsInfluence = true;
				string cost = Localizer.formatNumber( m_cost );
				NGUIUtils.setLabel( MainScreen, "Label", cost, TextUtils.INVALID_COLOR );
				NGUIUtils.setLabel( MainScreen, "Label Body", Localizer.lookup( m_locale, Localizer.sub( "value", cost ) ) );
				
				createDisplayObject();
			}
			else
			{
				//Show the dialog that leads to the IAP for just enough to buy the needed mats
				m_buyingResources = false;
				
				Dictionary<string, string> dialogTerms = new Dictionary<string, string>{ { "res2", Localizer.formatNumber( m_resources[2] ) } };
				NGUIUtils.setLabel( MainScreen, "Label", Localizer.lookup("ui:purchaseResource_influenceButton") );
				NGUIUtils.setLabel( MainScreen, "Label Body", Localizer.lookup("notices:influencePurchase_missingInfluence", dialogTerms));
				
				// The resource sprite is hidden in this layout, because the button shows a text
				// label instead of a price.
				Transform t = UnityUtils.getTransform( MainScreen, "Sprite Resource" );
				if ( null != t )
				{
					t.gameObject.SetActive( false );
				}
				
				createDisplayObject();
			}
			
			// Chains the back handler so that OnDestroy can restore the previous one.
			m_onBackFurther = ProcessManager.onBack;
			ProcessManager.onBack = onBackButton;
		}
		
		/// <summary>
		/// Enables the item camera and shows a 3D model of the missing resources in the "Container"
		/// child. A non-null m_displayObjects tells OnDestroy to switch that camera off again.
		/// </summary>
		private void createDisplayObject()
		{
			Object asset = null;
			
			Transform container = UnityUtils.getTransform( gameObject, "Container" );
			
			m_displayObjects = new List<GameObject>();
			
			NGUIUtils.enableItemCamera( true, true );
			
			float scale = 25;
			
			// If no model is found the list stays empty, but the item camera remains enabled.
			asset = UnityUtils.resourceModel( m_resources );
			if ( asset != null )
			{
				GameObject item = (GameObject)Instantiate( asset );
				UnityUtils.SetLayer( item, NGUIUtils.LAYER_FOREGROUND );
				item.transform.parent = container;
				item.transform.position = Vector3.zero;
				item.transform.localPosition = new Vector3( -265, 16, 0 );
				item.transform.rotation = Quaternion.identity;
				item.transform.localRotation = Quaternion.Euler( 0, 180, 0 );
				item.transform.localScale = Vector3.one * scale;
				
				m_displayObjects.Add( item );
			}
		}
		
		/// <summary>
		/// Builds the "value" substitution that names every non-zero slot. For example, {100, 0,
		/// 50} first takes the name of slot 0, then wraps it with the name of slot 2 through the
		/// "multiple" phrase. A third non-zero slot would nest the earlier phrase as res1.
		/// </summary>
		public static Dictionary<string,string> getSubs( int[] resources )
		{
			string res1 = string.Empty ;
			for( int i = 0;i < 3;++i )
			{
				if ( resources[ i] != 0 )
				{
					if ( res1.Length == 0 )
					{
						res1 = TextUtils.getResourceName( i );
					}
					else
					{
						res1 = Localizer.lookup( "ui:purchaseResource_multiple", new Dictionary<string,string>
						{
							{"res1", res1},
							{"res2", TextUtils.getResourceName( i ) },
						} );
					}
				}
			}
			
			return Localizer.sub( "value", res1 );
		}
		
		/// <summary>
		/// Runs after onClose destroys the screen. The blur and the back handler are released
		/// before the caller is notified.
		/// </summary>
		private void OnDestroy()
		{
			if ( m_displayObjects != null )
			{
				m_displayObjects = null;
				
				NGUIUtils.enableItemCamera( true, false );
			}
			
			UI.BlurredBackBufferDeferred.Dispose( this.m_blurredBackBuffer ) ;
			this.m_blurredBackBuffer = null;
			
			ProcessManager.onBack = m_onBackFurther;
			
			// Called exactly once per dialog, with None when it closed by the close button, the
			// back button or the route to in-app purchase.
			if ( OnClosed != null )
			{
				OnClosed( m_result, m_data );
			}
		}
		
		private void Update()
		{
			m_clickTimeout -= Time.deltaTime;
		}
		
		/// <summary>
		/// Spends the conversion price first. Only on success does it add each non-zero slot and
		/// report the purchase to the server. Returns false and adds nothing when spending fails.
		/// </summary>
		private static bool purchaseResources( int[] resources, string context )
		{
			int cost = settings.Settings.getPremiumAmountForResources( resources );
			
			Player player = Player.getPlayer( UserSerialization.ELocation.Home );
			
			// The price is recomputed from the array passed in.
			Player.EBuyResult canBuy = player.spend( new int[]{ 0, 0, cost }, Player.EUpdateResourcesContext.BuyResourcesInline );
			if ( canBuy == Player.EBuyResult.Success )
			{
				for ( int i = 0; i < 3; i++)
				{
					if ( resources[ i] != 0 )
					{
						player.updateResources( i, resources[ i], Player.EUpdateResourcesContext.BuyResourcesInline, null);
					}
				}
				
				// Sends the amounts bought, the resulting totals, the caller's context and the A/B
				// group "resource_conversion".
				rpc.Player.buy_resources( resources, player.resources(), context, settings.PromoSettings.get_ab_group( "resource_conversion" ) );
				
				return true;
			}
			else
			{
				return false;
			}
			
		}
		
		/// <summary>
		/// Opens the in-app purchase screen and closes this dialog at once. The navigation overlay
		/// is moved from the blur's disabled list into m_disabledObjects, so that the purchase
		/// screen keeps it hidden.
		/// </summary>
		private void onBuyInfluenceToBuyMissingResources()
		{
			int cost = settings.Settings.getPremiumAmountForResources( m_resources );
			
			int[] resTemp = new int[ 3];
			
			resTemp[ 2] = cost;
			
			PurchaseInfo info = new PurchaseInfo();
			info.Resources = m_resources;
			info.Data = m_data;
			info.Context = m_context;
			
			UI.BlurredBackBufferDeferred blurrer = this.m_blurredBackBuffer.GetComponent<UI.BlurredBackBufferDeferred>();
			GameObject navObj = blurrer.RemoveGameObjectFromDisabled( "NavigationOverlay" );
			if (navObj != null)
			{
				if ( this.m_disabledObjects == null )
				{
					this.m_disabledObjects = new List<GameObject>();
				}
				
				this.m_disabledObjects.Add( navObj );
			}
			
			//Create IAP Screen
			IAPController.Create( new IAPConfig
			{
				OnPurchaseFinished = onInfluenceForResourcesBought,
				ObjectToHide = m_target,
				BlurredBufferFadein = 0.0f,
			}, this.m_disabledObjects );
			
			// Closing here runs OnDestroy, so OnClosed reports None before the in-app purchase has
			// finished.
			onClose();
		}

		private void onInfluenceForResourcesBought( bool success )
		{
			// Maps the in-app purchase outcome onto the dialog's result before notifying
			// OnClosedAfterInfluenceBought.
			m_result = success ? EResult.Success : EResult.None;
			
			if ( OnClosedAfterInfluenceBought != null )
			{
				OnClosedAfterInfluenceBought( m_result, m_data );
			}

			onClose();
		}
		
		/// <summary>
		/// Routes the main button. If conversion is possible it converts; every other case opens
		/// the in-app purchase screen.
		/// </summary>
		private void onPurchase()
		{
			if (m_clickTimeout > 0)
			{
				return;
			}
			
			if ( m_buyingResources && !m_cantAffordResourceAsInfluence )
			{
				// If spending fails, the dialog stays open and m_result is left unchanged.
				if ( purchaseResources( m_resources, m_context ) )	
				{
					m_result = EResult.Success;
					onClose();
				}
			}
			else if (m_buyingResources && m_cantAffordResourceAsInfluence || !m_buyingResources)
			{
				onBuyInfluenceToBuyMissingResources();
			}
			else
			{
				m_result = EResult.Store;
				onClose();
			}
		}
		
		/// <summary>
		/// Closes the dialog and shows the navigation overlay again.
		/// </summary>
		private void onBackButton( object data )
		{
			onClose();
			
			if ( this.m_navigationUI != null )
			{
				this.m_navigationUI.SetActive( true );
			}
		}
		
		/// <summary>
		/// MainScreen is the GameObject this component lives on, so destroying it also triggers
		/// OnDestroy.
		/// </summary>
		private void onClose()
		{
			Destroy( MainScreen );
			MainScreen = null;
		}
	}
}
