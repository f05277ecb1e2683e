using System.Collections.Generic;

using net;
using utils;

namespace Platform
{
	/// <summary>
	/// The promotions that the server runs for this player. The session start hands them over;
	/// retry asks the "promo" service again, with override parameters that let the server see a
	/// purchase that its data does not hold yet. Lookups only answer active promotions.
	/// </summary>
	public class PromoManager
	{
		public delegate void Callback();

		/// <summary>
		/// Fires each time the promotions are (re)loaded.
		/// </summary>
		public static event Callback onReady;

		private static List<Promotion> s_promotions = new List<Promotion>();
		private static bool s_ready;
		private static Dictionary<string, object> s_overrideParams;

		public static bool isReady
		{
			get { return s_ready; }
		}

		/// <summary>
		/// Takes the server's promotions; a null list means none.
		/// </summary>
		public static void init(List<object> promos)
		{
			s_promotions = new List<Promotion>();
			if (promos != null)
			{
				foreach (object p in promos)
				{
					if (p is Dictionary<string, object>)
					{
						s_promotions.Add(new Promotion(p as Dictionary<string, object>));
					}
				}
			}

			s_ready = true;
			if (onReady != null)
			{
				onReady();
			}
		}

		/// <summary>
		/// Parameters sent with the next retry; null clears them.
		/// </summary>
		public static void setOverideParams(Dictionary<string, object> overrideParams)
		{
			s_overrideParams = overrideParams;
		}

		/// <summary>
		/// Asks the server for the promotions again; onReady fires when they are in.
		/// </summary>
		public static void retry()
		{
			Dictionary<string, object> args = null;
			if (s_overrideParams != null)
			{
				args = new Dictionary<string, object>();
				args.Add("overrides", s_overrideParams);
			}

			ResponsePromise promise = CYTATEC.instance.call("promo", "list", args);
			promise.onSuccess = delegate(object data)
			{
				init(data as List<object>);
			};
			promise.onFailure = delegate(int code)
			{
				Engine.Logger.Crash("[PromoManager] retry failed: code=" + code);
			};
		}

		/// <summary>
		/// The active promotion of that id, or null.
		/// </summary>
		public static Promotion get(string id)
		{
			if (id == null)
			{
				return null;
			}
			foreach (Promotion promo in s_promotions)
			{
				if (promo.id == id && promo.active)
				{
					return promo;
				}
			}
			return null;
		}

		/// <summary>
		/// The active in-game item promotion that ends first, leaving out the one of id ignore.
		/// </summary>
		public static Promotion getNextPromotionWithGameItem(string ignore)
		{
			Promotion next = null;
			foreach (Promotion promo in s_promotions)
			{
				if (promo.actionType != Promotion.EPromoActionType.InGameItem || !promo.active || promo.id == ignore)
				{
					continue;
				}
				if (next == null || endsBefore(promo, next))
				{
					next = promo;
				}
			}
			return next;
		}

		/// <summary>
		/// The active promotion with a popup that ends first, among those whose popup was last
		/// shown longer than their cooldown ago (all of them with ignoreCooldown).
		/// </summary>
		public static Promotion getNextPromotionWithPopup(bool ignoreCooldown)
		{
			long now = TimeUtils.getServerTime();
			Promotion next = null;
			foreach (Promotion promo in s_promotions)
			{
				if (!promo.hasPopup || !promo.active)
				{
					continue;
				}
				if (!ignoreCooldown && now - promo.lastTimeShown < promo.popupCooldown)
				{
					continue;
				}
				if (next == null || endsBefore(promo, next))
				{
					next = promo;
				}
			}
			return next;
		}

		/// <summary>
		/// The active promotion that replaces the store product, or null.
		/// </summary>
		public static Promotion getPromotionForProduct(string productId)
		{
			foreach (Promotion promo in s_promotions)
			{
				if (promo.active && promo.getProductReplacement(productId) != null)
				{
					return promo;
				}
			}
			return null;
		}

		/// <summary>
		/// A promotion without an end time ends after any that has one.
		/// </summary>
		private static bool endsBefore(Promotion a, Promotion b)
		{
			if (a.endTime <= 0)
			{
				return false;
			}
			return b.endTime <= 0 || a.endTime < b.endTime;
		}
	}
}
