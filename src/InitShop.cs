/*
 * Fetches shop items after InitCYTATEC, collects each item's pid, appends five fixed power-cell
 * product ids and hands the array to PurchaseManager before completing. Any failure disables the
 * client without completing.
 */
using net;
using Platform;
using rpc;
using System.Collections.Generic;
using UnityEngine;
using utils;

public class InitShop : utils.BatchJob {

	public InitShop () : base () {
		AddDependency (typeof (InitCYTATEC));
	}

	public override void Perform() {
		// load the shop item data and set the list of products
		ResponsePromise promise = Shop.items();
		promise.onSuccess = OnShopItemsSuccess;
		promise.onFailure = OnShopItemsFailure;
	}

	private void OnShopItemsSuccess(object data) {
		if (data is List<object>) {
		    List<string> prods = new List<string>();
			List<object> responseItems = data as List<object>;
			// Each element is cast to a dictionary and must carry a "pid"; otherwise the cast or
			// the lookup throws.
			foreach (Dictionary<string, object> iap in responseItems) {
				prods.Add(iap["pid"].ToString());
			}
			
			prods.Add("dos.powercell10.test1");
			prods.Add("dos.powercell20.test1");
			prods.Add("dos.powercell45.test1");
			prods.Add("dos.powercell75.test1");
			prods.Add("dos.powercell150.test1");


			PurchaseManager.setProducts(prods.ToArray());
			OnComplete();
		}
		else {
			// A response that is not a list goes down the failure path with code 200.
			OnShopItemsFailure(200);
		}
	}
	
	private void OnShopItemsFailure(int code) {
		StatsManager.init_failed(GetType().Name);
		Logger.Crash("InitShop failed: code=" + code);
		UI.Fatals.ClientDisabled();
	}
}
