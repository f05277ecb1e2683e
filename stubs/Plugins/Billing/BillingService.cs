// Stand-in for the device's in-app billing service (the store's billing library that a game reaches
// through a native plug-in). It knows every product it is asked about, at the price in its table
// (0.99 USD when none was set), and it answers every purchase unpaid: the purchase fails with
// FAILURE_MESSAGE and no receipt, so nothing is bought. Only a test's own call to
// approveNextPurchaseForTest lets the next purchase go through, with a receipt made here.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Billing
{
	public class BillingProduct
	{
		public string ProductId;
		public decimal Price;
		public string CurrencyCode;
		public string LocalizedPrice;
	}

	public class BillingResult
	{
		public string ProductId;
		public bool Success;
		public int Quantity;
		public string Receipt;
		public string Message;
	}

	public static class BillingService
	{
		public const string FAILURE_MESSAGE = "Purchases are not available on this device.";
		public const decimal DEFAULT_PRICE = 0.99m;
		public const string CURRENCY = "USD";

		/// <summary>
		/// The price of each product; a test may set its own.
		/// </summary>
		public static readonly Dictionary<string, decimal> Prices = new Dictionary<string, decimal>();

		private static bool s_approveNext;
		private static int s_receipts;

		public static bool isSupported()
		{
			return true;
		}

		/// <summary>
		/// Answers the details of each product asked about.
		/// </summary>
		public static void queryProducts(string[] productIds, Action<List<BillingProduct>> onResult)
		{
			List<BillingProduct> products = new List<BillingProduct>();
			if (productIds != null)
			{
				foreach (string id in productIds)
				{
					decimal price;
					if (!Prices.TryGetValue(id, out price))
					{
						price = DEFAULT_PRICE;
					}
					products.Add(new BillingProduct {
						ProductId = id,
						Price = price,
						CurrencyCode = CURRENCY,
						LocalizedPrice = "$" + price.ToString("0.00", CultureInfo.InvariantCulture)
					});
				}
			}
			onResult(products);
		}

		/// <summary>
		/// Answers unpaid, unless a test approved this purchase beforehand.
		/// </summary>
		public static void purchase(string productId, Action<BillingResult> onResult)
		{
			BillingResult result = new BillingResult { ProductId = productId, Quantity = 1 };
			if (s_approveNext)
			{
				s_approveNext = false;
				result.Success = true;
				result.Receipt = "test-receipt-" + (++s_receipts) + "-" + productId;
			}
			else
			{
				result.Success = false;
				result.Message = FAILURE_MESSAGE;
			}
			onResult(result);
		}

		/// <summary>
		/// For tests only: the next purchase goes through.
		/// </summary>
		public static void approveNextPurchaseForTest()
		{
			s_approveNext = true;
		}
	}
}
