/*
 * Runs a modal dialog for upgrading a sector's operation by one level. Create instantiates the
 * dialog prefab, adds this component, then stores the sector ID and success callback; Unity runs
 * Awake inside AddComponent but Start later, so only Start reads the sector. Start hides the
 * navigation overlay, blurs the view behind, and fills labels, two comparison bars, the cost
 * button and lock flags from the current, next and maximum level settings, then takes over the
 * back handler. onUpgrade checks the locks and spends the cost, and a shortfall opens a purchase
 * dialog whose success calls onUpgrade again. OnDestroy undoes what Start changed.
 */
using Engine;
using UnityEngine;
using utils;
using world;
using world.ui;

namespace metaMap
{
	public class UpgradeOperationController : MonoBehaviour
	{
		public delegate void onEvent();
		
		/// <summary>
		/// Cost taken from the current level's settings in Start; reused unchanged when the upgrade
		/// is retried after buying resources.
		/// </summary>
		int[] m_upgradeCost = null;

		GameObject m_blurredBackBuffer;
		private UI.Window m_window;
		onEvent m_onSuccess;
		int m_sectorId;
		/// <summary>
		/// Both lock flags are set in Start and read by onUpgrade.
		/// </summary>
		bool m_commandRankLocked = false;
		bool m_zoneLocked = false;
		
		public static void Create(int sectorId, onEvent onSuccess)
		{
			GameObject gameObject = utils.NGUIUtils.Create("UI/Game/InfoVertical");
			gameObject.layer = utils.NGUIUtils.LAYER_UI;
			
			UpgradeOperationController controller = gameObject.AddComponent<UpgradeOperationController>();
			controller.m_sectorId = sectorId;
			controller.m_onSuccess = onSuccess;
		}
		
		void Awake()
		{
			Transform transform = UnityUtils.getTransform(gameObject, "Window");
			m_window = new UI.Window(transform.gameObject,-280);
			m_window.depth(3);
		}
		
		/// <summary>
		/// Found by name in Start and hidden if present; OnDestroy shows it again.
		/// </summary>
		GameObject m_navigationUI;
		void Start()
		{
			m_navigationUI = GameObject.Find("NavigationOverlay");
			if (m_navigationUI != null)
				m_navigationUI.SetActive(false);
			
			MetaData metaData = MetaData.getMetaData(UserSerialization.ELocation.Home);
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			
			// The blur covers both the main camera and the UI camera and is parented under this
			// dialog at depth 0; OnDestroy disposes it.
			m_blurredBackBuffer = UI.BlurredBackBufferDeferred.Create(null,new Camera[]{Camera.main,  utils.NGUIUtils.UiCam});
			UI.BlurredBackBufferDeferred blur = m_blurredBackBuffer.GetComponent<UI.BlurredBackBufferDeferred>();
			blur.Parent = gameObject.transform;
			blur.Depth = 0;			
			
			int level = metaData.getSectorLevel(m_sectorId);
			// levelPlus is the level the upgrade leads to, e.g. a sector at level 2 shows 3 in the
			// header and reads level 3 settings for the requirements.
			int levelPlus = level + 1;
			int maxLevel = settings.MetaMap.getOperationLevelCount(m_sectorId);
			
			NGUIUtils.setClick(gameObject, "Button Close", onClose);
			
			NGUIUtils.setLabel(gameObject, "Label Header", Localizer.lookup("meta", 
				"upgradeOperation_title", Localizer.sub("value", levelPlus.ToString())));
			
			NGUIUtils.setLabel(gameObject, "Label Body 1", Localizer.lookup("meta", getDesc()));
			NGUIUtils.setLabel(gameObject, "Label Body 2", Localizer.lookup("meta", "upgradeOperation_info"));
			NGUIUtils.setLabel(gameObject, "Subheader 2", Localizer.lookup("ui", "infosubheader2"));
			
			Transform trans = UnityUtils.getTransform(gameObject, "Timer");
			NGUIUtils.setLabel(trans.gameObject, "Label", utils.TimeUtils.format(settings.MetaMap.getOperationUpgradeDuration(m_sectorId)));
			
			trans = UnityUtils.getTransform(gameObject, "Label Cap");
			trans.gameObject.SetActive(false);
			
			settings.MetaMap.Operation.Level sectorLevel = settings.MetaMap.getOperationLevel(m_sectorId, level);
			settings.MetaMap.Operation.Level sectorLevelPlus = settings.MetaMap.getOperationLevel(m_sectorId, levelPlus);
			settings.MetaMap.Operation.Level sectorLevelMax = settings.MetaMap.getOperationLevel(m_sectorId, maxLevel);
			
			// The branch follows what the operation yields: a reward index of zero or more in the
			// next level, else a nonzero XP boost on the current level, else an influence boost;
			// if none applies, neither bar is filled.
			int resourceType = utils.CostUtils.nonZeroIndex(sectorLevelPlus.Reward);
			
			if(resourceType >= 0)
			{
				string icon = utils.UnityUtils.resourceIcon(resourceType);
				
				// Both bars share one scale: the current and next values as fractions of the
				// maximum level's value.
				setBar("1 Progress Bar", Localizer.lookup("meta", "upgradeOperation_duration"), 
					utils.TimeUtils.format(sectorLevelPlus.Duration), 
						sectorLevel.Duration, sectorLevelPlus.Duration, sectorLevelMax.Duration, 
						"ic_Timer");
				
				setBar("2 Progress Bar", Localizer.lookup("meta", "upgradeOperation_reward"), 
					TextUtils.getResourceString(resourceType, 
					                            sectorLevelPlus.Reward[resourceType]), 
						sectorLevel.Reward[resourceType], sectorLevelPlus.Reward[resourceType], 
						sectorLevelMax.Reward[resourceType], icon);
			}
			else if(sectorLevel.XpBoost != 0.0f)
			{
				string icon = utils.UnityUtils.resourceIcon(-1);
				
				setBar("1 Progress Bar", Localizer.lookup("meta", "upgradeOperation_duration"), 
					utils.TimeUtils.format(sectorLevelPlus.Duration), 
						sectorLevel.Duration, sectorLevelPlus.Duration, sectorLevelMax.Duration, 
						"ic_Timer");
				
				// Boosts are multipliers shown as percent above one, e.g. a next boost of 1.25
				// rounds to 25.
				setBar("2 Progress Bar", Localizer.lookup("meta", "upgradeOperation_reward"), 
					Localizer.lookup("ui", "genericPlusPercent", 
					                 Localizer.sub("value", 
					              	Mathf.RoundToInt((sectorLevelPlus.XpBoost-1.0f)*100.0f).ToString())), 
						sectorLevel.XpBoost, sectorLevelPlus.XpBoost, sectorLevelMax.XpBoost, 
						icon);
			}
			else if(sectorLevel.InfluenceAttackBoost != 0.0f || sectorLevel.InfluenceDefenseBoost != 0.0f)
			{
				float thisVal = 0.0f;
				float nextVal = 0.0f;
				float maxVal = 0.0f;
				
				// The attack boost is used whenever the current level has one; otherwise all three
				// values come from the defense boost.
				if(sectorLevel.InfluenceAttackBoost != 0.0f)
				{
					thisVal = sectorLevel.InfluenceAttackBoost;
					nextVal = sectorLevelPlus.InfluenceAttackBoost;
					maxVal = sectorLevelMax.InfluenceAttackBoost;
				}
				else
				{
					thisVal = sectorLevel.InfluenceDefenseBoost;
					nextVal = sectorLevelPlus.InfluenceDefenseBoost;
					maxVal = sectorLevelMax.InfluenceDefenseBoost;
				}
				
				string icon = utils.UnityUtils.resourceIcon(2);
				
				setBar("1 Progress Bar", Localizer.lookup("meta", "upgradeOperation_duration"), 
					utils.TimeUtils.format(sectorLevelPlus.Duration), 
						sectorLevel.Duration, sectorLevelPlus.Duration, sectorLevelMax.Duration, 
						"ic_Timer");
				
				setBar("2 Progress Bar", Localizer.lookup("meta", "upgradeOperation_reward"), 
					Localizer.lookup("ui", "genericPlusPercent", 
					                 Localizer.sub("value", 
					              	Mathf.RoundToInt((nextVal-1.0f)*100.0f).ToString())), 
						thisVal, nextVal, maxVal, 
						icon);
			}
			
			// The third bar is hidden, so only duration and reward are compared.
			trans = UnityUtils.getTransform(gameObject, "3 Progress Bar");
			trans.gameObject.SetActive(false);
			
			trans = UnityUtils.getTransform(gameObject, "Button Purchase 2");
			trans.gameObject.SetActive(true);
			m_upgradeCost = sectorLevel.UpgradeCost;
			CostUtils.updatePurchaseButton(trans.gameObject, m_upgradeCost);
			
			NGUIUtils.setClick(gameObject, "Button Purchase 2", onUpgrade, true);
			
			// Rank is compared with the next level's requirement; the zone lock applies when the
			// home player's meta data does not own the zone of this sector.
			m_commandRankLocked = player.CommandRank < sectorLevelPlus.RequiredCommandRank;
			m_zoneLocked = !metaData.ownsZone(m_sectorId);
			
			trans = UnityUtils.getTransform(gameObject, "Label Level");
			// The label shows when either lock applies, and the rank text takes precedence over
			// the zone text.
			trans.gameObject.SetActive(m_commandRankLocked || m_zoneLocked);
			
			if(m_commandRankLocked)
			{
				NGUIUtils.setLabel(gameObject, "Label Level", Localizer.lookup("ui", "objectUpgrade_requiredCommandRank", 
					Localizer.sub("value",sectorLevelPlus.RequiredCommandRank.ToString())));
			}
			else if(m_zoneLocked)
			{
				NGUIUtils.setLabel(gameObject, "Label Level", Localizer.lookup("meta", "upgradeOperation_requiredZone", 
					Localizer.sub("value",sectorLevelPlus.RequiredCommandRank.ToString())));
			}
			
			
			trans = UnityUtils.getTransform(gameObject, "Label New");
			trans.gameObject.SetActive(false);
			
			settings.MetaMap.Sector dsd = settings.MetaMap.getSector(m_sectorId);
			
			// The operation model is built inside the info panel at this scale, its renderers get
			// _Fade set to 1000, and it is moved to the window layer and posed at a fixed offset
			// and angle before its BuildMenu animation plays.
			float scale = 1900;
			Transform panel = UnityUtils.getTransform(gameObject, "Info Panel");
			GameObject display = utils.UnityUtils.createDisplayObject(panel, dsd.operationModelURL(),scale);
			Renderer[] rs = display.GetComponentsInChildren<Renderer>();
			foreach(Renderer r in rs)
				r.material.SetFloat("_Fade", 1000);
			
			utils.UnityUtils.SetLayer(display, NGUIUtils.LAYER_WINDOW);
			
			Vector3 modelScreenOffset = new Vector3(-280, -50, -100);
			display.transform.localPosition = modelScreenOffset;
			display.transform.localRotation = Quaternion.Euler(-50, -180, -35);
			utils.UnityUtils.playAnimation(display, "BuildMenu", false);
			
			trans = UnityUtils.getTransform(gameObject, "SubPanel");
			trans = UnityUtils.getTransform(trans.gameObject, "Table");
			
			UITable table = trans.GetComponent<UITable>();
			// Reposition runs last, after the rows' labels and visibility above are final.
			table.Reposition();

			// The previous back handler is kept in m_onBackFurther and restored in OnDestroy, so
			// the back key closes this dialog only while it exists.
			m_onBackFurther = Engine.ProcessManager.onBack;
			Engine.ProcessManager.onBack = onBackButton;
		}
		
		void onBackButton(object data)
		{
			onClose();
		}
		
		Engine.ProcessManager.Callback m_onBackFurther = null;
		
		void OnDestroy()
		{
			if(m_navigationUI != null)
				m_navigationUI.SetActive(true);
			
			UI.BlurredBackBufferDeferred.Dispose(m_blurredBackBuffer);
			m_blurredBackBuffer = null;
			
			m_window.dispose();
			m_window = null;
			Engine.ProcessManager.onBack = m_onBackFurther;
			m_onBackFurther = null;
		}
		
		void onClose()
		{
			// Destruction is delayed by 0.1 seconds, and OnDestroy then does the cleanup.
			Destroy(gameObject, 0.1f);
		}
		
		/// <summary>
		/// Fills Foreground with thisVal/maxVal and Foreground Plus with nextVal/maxVal, e.g.
		/// durations 30, 45 and 120 give 0.25 and 0.375, so the plus layer shows the gain; the icon
		/// sprite name is then passed through convertResourceIcon.
		/// </summary>
		void setBar(string name, string title, string val, float thisVal, 
		            float nextVal, float maxVal, string icon)
		{
			Transform trans = UnityUtils.getTransform(gameObject, name);
			NGUIUtils.setLabel(trans.gameObject, "Label Counter", val);
			NGUIUtils.setLabel(trans.gameObject, "Label Header", title);
			
			float percent = thisVal / maxVal;
			
			Transform t = UnityUtils.getTransform(trans.gameObject,"Foreground");
			UISprite sprite = t.GetComponent<UISprite>();
			sprite.fillAmount = percent;
			
			percent = nextVal / maxVal;
			
			t = UnityUtils.getTransform(trans.gameObject,"Foreground Plus");
			sprite = t.GetComponent<UISprite>();
			sprite.fillAmount = percent;
			
			t = UnityUtils.getTransform(trans.gameObject, "Sprite");
			sprite = t.GetComponent<UISprite>();
			sprite.spriteName = icon;
			
			NGUIUtils.convertResourceIcon(sprite);
		}
		
		void onUpgrade()
		{
			// The zone lock is checked first and explains itself with an OK popup; the rank lock
			// returns with no feedback here, its reason already showing in Label Level.
			if(m_zoneLocked)
			{
				PopupLayer layer = new Engine.PopupLayer(
					Localizer.lookup("meta", "upgradeOperation_noOwned"), PopupLayer.EType.Ok);
				
				layer.Header = Localizer.lookup("meta", "upgradeOperation_noOwnedHeader");
				layer.Icon = "ic_Sector";
				layer.AdditionalCameras.Add(NGUIUtils.UiCam);
				
				LayerManager.Current.addLayer(layer);
				
				return;
			}
			
			if(m_commandRankLocked)
				return;
			
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			
			// Only Success and NoCash are handled; any other result leaves the dialog open with
			// nothing changed.
			Player.EBuyResult r = player.spend(m_upgradeCost, 
			                                   Player.EUpdateResourcesContext.MetaOperationUpgrade);
			
			if(r == Player.EBuyResult.Success)
			{
				// The success callback runs first, then the dialog closes.
				m_onSuccess();
				onClose();
			}
			else if(r == Player.EBuyResult.NoCash)
			{
				// The purchase dialog gets the same cost; on success onPurchasedResources runs
				// onUpgrade again, which repeats the lock checks and the spend.
				world.ui.PurchaseResourcesController.Create(m_upgradeCost, 
				                                            "notices:meta_operationUpgradeNoCash",
				                                            onPurchasedResources,
				                                            null,
				                                            "metaAttack");
			}
		}
		
		void onPurchasedResources(PurchaseResourcesController.EResult result, object data)
		{
			// Any other result leaves this dialog as it was.
			if(result == PurchaseResourcesController.EResult.Success)
				onUpgrade();
		}

		/// <summary>
		/// Picks the description key by first match: attack influence, then defense influence, then
		/// battle points, then reward index 1 for credits; any other index falls through to plasma.
		/// </summary>
		string getDesc()
		{
			if(settings.MetaMap.getOperationInfluence(m_sectorId,
			           settings.MetaMap.OperationInfluence.Attack) > 0.0f)
				return "upgradeOperation_desc_inf";
			
			if(settings.MetaMap.getOperationInfluence(m_sectorId,
			           settings.MetaMap.OperationInfluence.Defense) > 0.0f)
				return "upgradeOperation_desc_inf_defense";
			
			if(settings.MetaMap.getOperationBattlePoints(m_sectorId) > 0.0f)
				return "upgradeOperation_desc_xp";
			
			int[] reward = settings.MetaMap.getOperationReward(m_sectorId);
			int resourceType = utils.CostUtils.nonZeroIndex(reward);
			
			if(resourceType == 1)
				return "upgradeOperation_desc_credits";
			
			return "upgradeOperation_desc_plasma";
		}
	}
}
