using System;
using System.Collections.Generic;
using UnityEngine;
using settings;
using utils;

namespace world.ui
{
	/// <summary>
	/// What the in-app purchase store is opened with: the handler told whether a purchase went
	/// through, an object hidden while the store shows, and the fade-in time of its blurred
	/// backdrop.
	/// </summary>
	public class IAPConfig
	{
		public Action<bool> OnPurchaseFinished = null;
		public GameObject ObjectToHide = null;
		public float BlurredBufferFadein = 0.25f;
	}

	/// <summary>
	/// The in-app purchase store: one item for each premium currency offer (the influence templates
	/// of the config), with its amount and its price from the purchase manager. Tapping an item
	/// buys it through the player; a purchase that goes through closes the store with success, a
	/// failed one shows the purchase manager's message, the close button closes it without. The
	/// objects hidden for the store are shown again when it closes.
	/// </summary>
	public class IAPController : MonoBehaviour
	{
		private IAPConfig m_config;
		private List<GameObject> m_hidden = new List<GameObject>();
		private GameObject m_blurredBackground;
		private bool m_closed = false;

		public static void Create(IAPConfig config, List<GameObject> disabledObjects = null)
		{
			GameObject go = NGUIUtils.Create("UI/Game/IAPStore", 1);
			go.layer = NGUIUtils.LAYER_FOREGROUND;
			IAPController controller = go.AddComponent<IAPController>();
			controller.m_config = config ?? new IAPConfig();
			controller.hide(controller.m_config.ObjectToHide);
			// The objects handed over stay hidden while the store shows, and are shown again when it
			// closes, whether they were hidden already or not.
			if (disabledObjects != null)
			{
				foreach (GameObject obj in disabledObjects)
				{
					if (obj != null)
					{
						obj.SetActive(false);
						controller.m_hidden.Add(obj);
					}
				}
			}
			UI.UIDispatcher.IAPStoreOpened();
		}

		private void Start()
		{
			m_blurredBackground = UI.BlurredBackBufferDeferred.Create(null, Camera.main, NGUIUtils.UiCam);
			UI.BlurredBackBufferDeferred blur = m_blurredBackground.GetComponent<UI.BlurredBackBufferDeferred>();
			blur.ExcludeFromBlur(gameObject);
			blur.Parent = transform;
			blur.Depth = 0;
			blur.FadeTime = m_config.BlurredBufferFadein;

			NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("ui", "iap_header"));
			NGUIUtils.setClick(gameObject, "Button Close", onClose);
			createItems();
		}

		private void createItems()
		{
			Transform grid = UnityUtils.getTransform(gameObject, "Grid");
			GameObject itemTemplate = UnityUtils.getTransform(grid.gameObject, "Item").gameObject;
			itemTemplate.SetActive(false);

			List<InfluenceTemplate> offers = new List<InfluenceTemplate>();
			foreach (KeyValuePair<string, ObjectTemplate> pair in ObjectTemplate.Templates)
			{
				InfluenceTemplate offer = pair.Value as InfluenceTemplate;
				if (offer != null && !string.IsNullOrEmpty(offer.ProductId))
				{
					offers.Add(offer);
				}
			}
			// Cheapest offer first: the offers are ordered by the premium amount they give.
			offers.Sort((a, b) => premiumAmount(a).CompareTo(premiumAmount(b)));

			int index = 0;
			foreach (InfluenceTemplate offer in offers)
			{
				GameObject item = NGUITools.AddChild(grid.gameObject, itemTemplate);
				item.name = index.ToString("D2") + " " + offer.Id;
				item.SetActive(true);
				NGUIUtils.setLabel(item, "Label Name", offer.Name);
				NGUIUtils.setLabel(item, "Label Amount", Localizer.formatNumber(premiumAmount(offer)));
				NGUIUtils.setLabel(item, "Label Price", Platform.PurchaseManager.getLocalizedPrice(offer.ProductId));
				InfluenceTemplate chosen = offer;
				NGUIUtils.setClick(item, delegate() { buy(chosen); }, true);
				++index;
			}
			UIGrid uiGrid = grid.GetComponent<UIGrid>();
			if (uiGrid != null)
			{
				uiGrid.Reposition();
			}
		}

		private static int premiumAmount(ObjectTemplate template)
		{
			return template.Amounts != null && template.Amounts.Length > 2 ? template.Amounts[2] : 0;
		}

		private void buy(InfluenceTemplate offer)
		{
			if (m_closed)
			{
				return;
			}
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			player.buy(offer, true, onBought, null);
		}

		private void onBought(Player.EBuyResult result, string id, object data)
		{
			if (result == Player.EBuyResult.Success)
			{
				close(true);
			}
			else if (result == Player.EBuyResult.PurchaseFailed)
			{
				Engine.LayerManager.Current.addLayer(new Engine.PopupLayer(Platform.PurchaseManager.lastTransactionFailureMessage, Engine.PopupLayer.EType.Ok));
			}
		}

		private void onClose()
		{
			close(false);
		}

		private void close(bool success)
		{
			if (m_closed)
			{
				return;
			}
			m_closed = true;
			if (m_blurredBackground != null)
			{
				UI.BlurredBackBufferDeferred.Dispose(m_blurredBackground);
				m_blurredBackground = null;
			}
			foreach (GameObject obj in m_hidden)
			{
				if (obj != null)
				{
					obj.SetActive(true);
				}
			}
			m_hidden.Clear();
			if (m_config.OnPurchaseFinished != null)
			{
				m_config.OnPurchaseFinished(success);
			}
			Destroy(gameObject);
		}

		private void hide(GameObject obj)
		{
			if (obj != null && obj.activeSelf)
			{
				obj.SetActive(false);
				m_hidden.Add(obj);
			}
		}
	}
}
