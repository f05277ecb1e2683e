using System.Collections.Generic;
using UnityEngine;

using Billing;
using world;

namespace Platform
{
	/// <summary>
	/// The in-app store, over the device's billing service. InitShop gives it the product ids
	/// that the server sells; init asks the billing service for their prices; buy runs one
	/// purchase at a time and hands its outcome, with the receipt that the server checks, to the
	/// caller or to the home player.
	/// </summary>
	public class PurchaseManager
	{
		public delegate void OnInit(bool success);
		public delegate void OnPurchase(string productId, int quantity, bool success, string data, double price, string currencyCode);

		private static string[] s_productIds = new string[0];
		private static Dictionary<string, BillingProduct> s_products = new Dictionary<string, BillingProduct>();
		private static bool s_busy;
		private static bool s_payer;
		private static string s_lastTransactionFailureMessage;

		/// <summary>
		/// True while a purchase waits for the billing service.
		/// </summary>
		public static bool busy
		{
			get { return s_busy; }
		}

		/// <summary>
		/// Whether the player has ever paid, as the session start tells.
		/// </summary>
		public static bool payer
		{
			get { return s_payer; }
			set { s_payer = value; }
		}

		/// <summary>
		/// The billing service's message for the last purchase that failed.
		/// </summary>
		public static string lastTransactionFailureMessage
		{
			get { return s_lastTransactionFailureMessage; }
		}

		public static void setProducts(string[] productIds)
		{
			s_productIds = productIds ?? new string[0];
		}

		/// <summary>
		/// Loads the prices of the products set; onComplete (may be null) hears whether the
		/// billing service is there.
		/// </summary>
		public static void init(OnInit onComplete)
		{
			if (!BillingService.isSupported())
			{
				Debug.Log("[PurchaseManager] billing not supported");
				if (onComplete != null)
				{
					onComplete(false);
				}
				return;
			}

			BillingService.queryProducts(s_productIds, delegate(List<BillingProduct> products)
			{
				s_products.Clear();
				foreach (BillingProduct product in products)
				{
					s_products[product.ProductId] = product;
				}
				if (onComplete != null)
				{
					onComplete(true);
				}
			});
		}

		/// <summary>
		/// True when the billing service knows the product, so it can be sold.
		/// </summary>
		public static bool isValidItem(string productId)
		{
			return productId != null && s_products.ContainsKey(productId);
		}

		/// <summary>
		/// The product's price in the store's currency, 0 for a product the store does not know.
		/// </summary>
		public static decimal getPrice(string productId)
		{
			BillingProduct product;
			if (productId != null && s_products.TryGetValue(productId, out product))
			{
				return product.Price;
			}
			return 0m;
		}

		/// <summary>
		/// The product's price as the store shows it ("$4.99"), empty for an unknown product.
		/// </summary>
		public static string getLocalizedPrice(string productId)
		{
			BillingProduct product;
			if (productId != null && s_products.TryGetValue(productId, out product))
			{
				return product.LocalizedPrice;
			}
			return string.Empty;
		}

		/// <summary>
		/// Buys for the home player, whose onPurchase hears the outcome.
		/// </summary>
		public static void buy(string productId)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			buy(productId, player.onPurchase);
		}

		/// <summary>
		/// Starts a purchase unless one is under way; onPurchase hears whether it went through,
		/// with the receipt as its data.
		/// </summary>
		public static void buy(string productId, OnPurchase onPurchase)
		{
			if (s_busy)
			{
				return;
			}

			s_busy = true;
			BillingService.purchase(productId, delegate(BillingResult result)
			{
				s_busy = false;

				BillingProduct product;
				s_products.TryGetValue(productId, out product);
				double price = product != null ? (double)product.Price : 0.0;
				string currencyCode = product != null ? product.CurrencyCode : null;

				if (!result.Success)
				{
					s_lastTransactionFailureMessage = result.Message;
					Debug.Log("[PurchaseManager] purchase of " + productId + " failed: " + result.Message);
				}

				if (onPurchase != null)
				{
					onPurchase(productId, result.Quantity, result.Success, result.Receipt, price, currencyCode);
				}
			});
		}
	}
}
