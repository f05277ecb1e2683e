/*
 * Reads a delivery port's item, promo key and amount from a nested "DeliveryPort" config section,
 * and treats the port as a promo object. It is offered only when the base check passes and the
 * promo key resolves through PromoManager; opening it sends that promotion to the UI dispatcher. A
 * static helper swaps glow and light children between blue and red sets.
 */
using Platform;
using System.Collections.Generic;
using UI;
using UnityEngine;
using utils;
using world;

namespace settings
{
	public class DeliveryPortObjectTemplate : ObjectTemplate
	{
		public DeliveryPortObjectTemplate(Dictionary<string, object> config)
		{
			// The cast throws if the "DeliveryPort" key is missing or its value is not a
			// string-keyed dictionary.
			Dictionary<string, object> deliveryConfig = (Dictionary<string, object>)config["DeliveryPort"];
			this.Item = SettingsReader.getPossibleString(deliveryConfig, "Item");
			this.Promo = SettingsReader.getPossibleString(deliveryConfig, "Promo");
			this.Amount = SettingsReader.getPossibleInt(deliveryConfig, "Amount");
		}

		public override void buildMenu(GameObject obj)
		{
			base.buildMenu(obj);
			Animation componentInChildren = obj.GetComponentInChildren<Animation>();
			// Stopping the animation and resetting Bone_Cargo leaves the menu preview's cargo at
			// its local origin and unit scale.
			componentInChildren.enabled = false;
			Transform transform = UnityUtils.getTransform(obj, "Bone_Cargo");
			transform.localPosition = Vector3.zero;
			transform.localScale = Vector3.one;
		}

		public static void setReady(GameObject obj, bool ready)
		{
			Transform transform = UnityUtils.getTransform(obj, "FXGlow");
			// ready=true shows the red glow and lights and hides the blue ones; false does the
			// reverse.
			transform.gameObject.SetActive(!ready);
			transform = UnityUtils.getTransform(obj, "LIGHTS BLUE");
			transform.gameObject.SetActive(!ready);
			transform = UnityUtils.getTransform(obj, "FXGlow_RED");
			transform.gameObject.SetActive(ready);
			transform = UnityUtils.getTransform(obj, "LIGHTS RED");
			transform.gameObject.SetActive(ready);
		}

		public override bool isPromo()
		{
			return true;
		}

		public override void openPromo()
		{
			Promotion promo = PromoManager.get(this.Promo);
			UIDispatcher.Instance.OnDisplayPromo.Invoke(promo);
		}

		public override bool isAvailable(Player player)
		{
			// The null check on Promo runs first, so PromoManager.get is never called with a null
			// key.
			return base.isAvailable(player) && this.Promo != null && PromoManager.get(this.Promo) != null;
		}

		public string Item;

		public string Promo;

		public int Amount;
	}
}
