using System.Collections.Generic;
using Engine;
using settings;
using UnityEngine;
using utils;

namespace world.ui.mechbay
{
	/// <summary>
	/// The paid shortcuts of the mech bay: repairs bought with plasma, and influence bribes that
	/// finish repairs and upgrades at once. Each asks first with the current cost; when the player
	/// cannot pay, the resources are offered for purchase and, once bought, RetryCallback starts the
	/// flow again.
	/// </summary>
	public static class RepairUtils
	{
		public delegate int[] OnGetCost();
		public delegate void OnComplete(bool success);
		public delegate void Callback();

		/// <summary>
		/// Run again once missing resources have been bought.
		/// </summary>
		public static Callback RetryCallback;

		/// <summary>
		/// The bay whose screen the queries are shown over; null shows them over the current layer.
		/// </summary>
		public static MechBayController MechBayController;

		/// <summary>
		/// Local notification type for the end of the running repairs.
		/// </summary>
		private const int REPAIR_NOTIFICATION = 13;

		private class Query
		{
			public List<Mech> Mechs;
			public OnGetCost GetCost;
			public OnComplete Complete;
			public string Location;
			public GameObject Target;
		}

		/// <summary>
		/// Offers to finish the mechs' repairs (or to revive them) for influence.
		/// </summary>
		public static void bribeRepairs(List<Mech> mechs, string headerKey, string bodyKey, OnGetCost onGetCost, OnComplete onComplete)
		{
			Query query = new Query { Mechs = mechs, GetCost = onGetCost, Complete = onComplete };
			query.Location = MechBayController != null ? MechBayController.Location : null;
			query.Target = MechBayController != null ? MechBayController.gameObject : null;

			PopupLayer popup = new UI.SpendInfluenceQueryPopupLayer(bodyKey, PopupLayer.EType.YesNo, onBribeRepairsQuery, query, onGetCost);
			popup.Header = Localizer.lookup(headerKey, null);
			addPopup(popup, query.Target);
		}

		private static void onBribeRepairsQuery(PopupLayer.EResult result, object data)
		{
			Query query = data as Query;
			if (result != PopupLayer.EResult.Yes)
			{
				complete(query, false);
				return;
			}

			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int[] cost = query.GetCost();
			Player.EBuyResult buy = player.spend(cost, Player.EUpdateResourcesContext.MechRepairBribe, query.Mechs.Count.ToString());
			if (buy == Player.EBuyResult.Success)
			{
				List<string> repairing = new List<string>();
				List<string> dead = new List<string>();
				foreach (Mech mech in query.Mechs)
				{
					if (player.isBeingRepaired(mech.Id))
					{
						repairing.Add(mech.Id);
					}
					else
					{
						dead.Add(mech.Id);
					}
				}
				if (repairing.Count > 0)
				{
					startBribe(repairing, true, query.Location);
				}
				if (dead.Count > 0)
				{
					startBribe(dead, false, query.Location);
				}
				Engine.audio.AudioManager.Instance.queue("hangarSkipRepair", 0);
				createRepairAllNotifications();
				complete(query, true);
			}
			else
			{
				noCash(cost, query);
			}
		}

		/// <summary>
		/// Finishes the repairs of the mechs on the client and tells the server: repairing says
		/// whether they are under repair (the repair is skipped) or wait for one (it is never
		/// needed).
		/// </summary>
		public static void startBribe(List<string> ids, bool repairing, string location)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			long time = TimeUtils.getServerTime();
			if (repairing)
			{
				rpc.Mechs.skipRepairing(ids, player.resources(), time, location);
			}
			else
			{
				rpc.Mechs.skipRepair(ids, player.resources(), time, location);
			}

			foreach (string id in ids)
			{
				player.MechData.completeRepair(id);
				if (UI.UIDispatcher.Instance.OnMechRepairComplete != null)
				{
					UI.UIDispatcher.Instance.OnMechRepairComplete(id, MechData.ECompleteType.Skip);
				}
			}
		}

		/// <summary>
		/// Offers to finish running upgrades for influence. With mechs, their upgrades are finished
		/// here; without (slot and power research), onComplete finishes the research.
		/// </summary>
		public static void bribeUpgrades(List<Mech> mechs, string bodyKey, OnGetCost onGetCost, OnComplete onComplete, GameObject target)
		{
			Query query = new Query { Mechs = mechs, GetCost = onGetCost, Complete = onComplete, Target = target };
			PopupLayer popup = new UI.SpendInfluenceQueryPopupLayer(bodyKey, PopupLayer.EType.YesNo, onBribeUpgradesQuery, query, onGetCost);
			popup.Header = Localizer.lookup("notices", "tierscreen_bypassQueryHeader");
			addPopup(popup, target);
		}

		private static void onBribeUpgradesQuery(PopupLayer.EResult result, object data)
		{
			Query query = data as Query;
			if (result != PopupLayer.EResult.Yes)
			{
				complete(query, false);
				return;
			}

			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int[] cost = query.GetCost();
			Player.EUpdateResourcesContext context = query.Mechs != null ? Player.EUpdateResourcesContext.MechUpgradeBribe : Player.EUpdateResourcesContext.ComponentUpgradeBribe;
			Player.EBuyResult buy = player.spend(cost, context, null);
			if (buy == Player.EBuyResult.Success)
			{
				if (query.Mechs != null)
				{
					long now = TimeUtils.getServerTime();
					foreach (Mech mech in query.Mechs)
					{
						player.MechData.completeUpgrade(mech.Id, now, true);
					}
				}
				complete(query, true);
			}
			else
			{
				noCash(cost, query);
			}
		}

		/// <summary>
		/// Starts plasma repairs of the mechs, after a query when queryKey is given.
		/// </summary>
		public static void buyRepairs(List<Mech> mechs, string queryKey, OnGetCost onGetCost, OnComplete onComplete, GameObject target, string location)
		{
			Query query = new Query { Mechs = mechs, GetCost = onGetCost, Complete = onComplete, Target = target, Location = location };
			if (queryKey == null)
			{
				onBuyRepairsQuery(PopupLayer.EResult.Yes, query);
				return;
			}

			PopupLayer popup = new PopupLayer(Localizer.lookup(queryKey, null), PopupLayer.EType.YesNo, onBuyRepairsQuery, query);
			popup.Header = Localizer.lookup("notices", "mechbay_repairQueryHeader");
			popup.Model = UnityUtils.resourceModelURL(onGetCost());
			addPopup(popup, target);
		}

		private static void onBuyRepairsQuery(PopupLayer.EResult result, object data)
		{
			Query query = data as Query;
			if (result != PopupLayer.EResult.Yes)
			{
				complete(query, false);
				return;
			}

			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int[] cost = query.GetCost();
			if (player.canBuy(cost) != Player.EBuyResult.Success)
			{
				noCash(cost, query);
				return;
			}

			foreach (Mech mech in query.Mechs)
			{
				player.startRepair(mech, CostUtils.repairCosts(new List<Mech> { mech }), query.Location);
				if (UI.UIDispatcher.Instance.OnMechStartRepair != null)
				{
					UI.UIDispatcher.Instance.OnMechStartRepair(mech.Id);
				}
			}
			Engine.audio.AudioManager.Instance.queue("hangarStartRepair", 0);
			createRepairAllNotifications();
			complete(query, true);
		}

		/// <summary>
		/// One local notification tells when the last running repair ends; it is replaced on each
		/// change and dropped when nothing is under repair.
		/// </summary>
		public static void createRepairAllNotifications()
		{
			Dictionary<string, string> key = Platform.NotificationsManager.getKey(REPAIR_NOTIFICATION, string.Empty, 0);
			Platform.NotificationsManager.RemoveLocalNotification(key);

			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			float percent = 0f;
			int seconds = player.getLongestRemainingRepairTime(ref percent);
			if (seconds > 0)
			{
				Platform.NotificationsManager.ScheduleLocalNotification(Localizer.lookup("notifications", "MechsRepaired", null), seconds, key, true);
			}
		}

		private static void noCash(int[] cost, Query query)
		{
			PurchaseResourcesController.Create(cost, Localizer.lookup("notices", "generic_notEnoughInfluence"), onPurchasedResources, null, "repair", query.Target);
			complete(query, false);
		}

		private static void onPurchasedResources(PurchaseResourcesController.EResult result, object data)
		{
			if (result == PurchaseResourcesController.EResult.Success && RetryCallback != null)
			{
				RetryCallback();
			}
		}

		private static void complete(Query query, bool success)
		{
			if (query.Complete != null)
			{
				query.Complete(success);
			}
		}

		private static void addPopup(PopupLayer popup, GameObject target)
		{
			if (target != null)
			{
				popup.Target = target;
			}
			if (MechBayController != null && MechBayController.gameObject == target)
			{
				popup.AdditionalCameras.AddRange(MechBayController.additionalCameras());
			}
			popup.AdditionalCameras.Add(NGUIUtils.UiCam);
			LayerManager.Current.addLayer(popup);
		}
	}
}
