/*
 * Builds and runs a promo popup that shows the components of one bundle and sells it. initPrefab
 * fills the headline and splash labels, looks the bundle up by the promotion's "bundleid"
 * parameter, sets the purchase button's price and click handler, and puts a 3D model with stats
 * into each "Weapon" slot. Each model's transform and starting rotation go into parallel lists,
 * which Update reads every frame to sway the models. A click tracks the action, disables the
 * button and starts the purchase. A successful purchase stores the receipt, encashes the promo and
 * opens the hangar or mech bay, and OnAction fires whether or not the purchase succeeded.
 */
using UnityEngine;
using utils;
using System.Collections.Generic;
using settings;
using world.ui.mechbay;
using Platform;
using units.states.structure;
using rendering;
using metaMap;

namespace world.ui
{
	public class BundleComponentPromoIntroHandler : InGameItemPromoIntroHandler
	{
		/// <summary>
		/// Holds one phase offset per rotating model, indexed by that model's position in
		/// m_weaponsToRotate.
		/// </summary>
		float[] m_rotationOffsetsTime = new float[]{0.3f, 1.2f, 2.1f};
		/// <summary>
		/// Sets the sine amplitude, applied as a fraction of the base Y angle: with Y = 135 and
		/// 0.1, each model swings by about ±13.5 degrees.
		/// </summary>
		float[] m_rotationDistanceRad = new float[]{0.1f, 0.1f, 0.1f};
		private float m_time;
		/// <summary>
		/// Adds this fixed amount on each Update call, so the sway speed depends on frame rate, not
		/// elapsed time.
		/// </summary>
		float m_timeStep = 0.016f;
		/// <summary>
		/// Shares its index with m_originalRotationsDeg, and InitComponentView adds to both lists
		/// together.
		/// </summary>
		List<Transform> m_weaponsToRotate;
		List<Vector3> m_originalRotationsDeg;

		public BundleComponentPromoIntroHandler ()
		{
		}


		public override void initPrefab (Platform.Promotion promotion, Transform promoTransform)
		{
			m_promotion = promotion;
			m_promoTransform = promoTransform;

			m_weaponsToRotate = new List<Transform>();
			m_originalRotationsDeg = new List<Vector3>();

			Transform navBar = promoTransform.getTransform("Nav Bar");
			
			navBar.gameObject.setLabel("Label Title",m_promotion.getLocalizedDefault("headline"));
			navBar.gameObject.setLabel("Label Header",m_promotion.getLocalizedDefault("subheader"));
			string splash = m_promotion.getLocalizedDefault("splash");
			// An empty splash hides the "Discount" element; otherwise the splash text goes into
			// "Label Percent".
			if (string.IsNullOrEmpty(splash))
			{
				Transform spash = promoTransform.getTransform("Discount");
				if(spash!=null)
				{
					spash.gameObject.SetActive(false);
				}
			}
			else
			{
				promoTransform.gameObject.setLabel("Label Percent",splash);
			}

			//SC-381 reverting to bundle IDs, so that names can be changed at any time, without breaking the build.
			BundleTemplate bundle = GetBundle(promotion.getCustomParam("bundleid"));
			m_items = bundle != null ? new List<string>(bundle.Items) : new List<string>();
			if (bundle != null)
				SetupShopButton(bundle);

			promoTransform.gameObject.setClick("Button Purchase",onPopupButton);

			
			List<Transform> weaponSlots = new List<Transform>();
			promoTransform.getTransforms("Weapon",weaponSlots);

			int index = 0;

			List<ComponentTemplate> components = new List<ComponentTemplate>();
			if (bundle !=null)
			{
				components = GetComponents(bundle.Items);
			}
			// components stays empty when no bundle matched, so no slot is filled.
			foreach (ComponentTemplate weaponTemplate in components)
			{
				// Drops any components beyond the number of slots.
				if (index >= weaponSlots.Count)
				{
					break;
				}
				// A failed model creation hides that slot but still uses it up, so the next
				// component goes in the following slot.
				if (!InitComponentView(weaponTemplate, weaponSlots[index]))
				{
					weaponSlots[index].gameObject.SetActive(false);
				}
				index ++;
			}
			// Hides every slot that received no component.
			for (int i = index; i < weaponSlots.Count; i++)
			{
				weaponSlots[i].gameObject.SetActive(false);

			}
			
			
			NGUIUtils.enableItemCamera(true,true);

			//BG hack
			Transform bg_quad = promoTransform.getTransform("Quad");
			if (bg_quad)
				bg_quad.gameObject.SetActive (false);

			SetupTimer();
		}


		private bool InitComponentView(ComponentTemplate weaponTemplate, Transform parent)
		{
			// Shifts both the model and its rarity FX by this offset so the two stay aligned.
			Vector3 vOffset = new Vector3 (-120, -20, 0);
			GameObject weaponDisplay = null;

			try
			{
				// On an exception, returns before anything is added to the rotation lists, so the
				// parallel lists stay in step.
				weaponDisplay = UnityUtils.createDisplayObject(parent, weaponTemplate.getModelTemplate(), weaponTemplate.DisplayScale * 1.5f);
			}
			catch(System.Exception)
			{
				return false;
			}
			UnityUtils.SetLayer(weaponDisplay, NGUIUtils.LAYER_FOREGROUND_OBJECT);
			
			weaponDisplay.transform.localPosition = weaponTemplate.displayOffset() + vOffset;
			Vector3 vRotation = new Vector3(15,135,-15);
			weaponDisplay.transform.localRotation = Quaternion.Euler(vRotation.x, vRotation.y, vRotation.z);
			
			weaponTemplate.modifyModel(weaponDisplay);

			// Save the transform for animation
			m_weaponsToRotate.Add(weaponDisplay.transform);

			// Save it original rotation
			m_originalRotationsDeg.Add(vRotation);

			// Add weapon rarity FX
			GameObject fx = ComponentList.addRarityFX(parent, weaponTemplate, 210, NGUIUtils.LAYER_FOREGROUND_OBJECT);
			fx.transform.localPosition = fx.transform.localPosition + vOffset;
			
			Transform highlighted = parent.getTransform("Highlighted");
			if (highlighted != null)
			{
				highlighted.gameObject.SetActive(true);
			}
			
			parent.gameObject.setLabel("Label Name", weaponTemplate.Name);
			
			List<string> statsNames = new List<string>();
			List<string> statsValues = new List<string>();
			Transform stats = parent.getTransform("Stats");
			
			ComponentUtils.getStats(weaponTemplate, statsNames, statsValues);
			
			int statIdx = 0;
			// Fills min(children, stats) rows using 1-based label names. For example, with 4
			// children and 2 stats, rows 1 and 2 are filled and children 2 and 3 are hidden.
			while (statIdx < stats.childCount && statIdx < statsNames.Count)
			{
				stats.gameObject.setLabel("Label StatHeader " + (statIdx+1), statsNames[statIdx]);
				stats.gameObject.setLabel("Label Stat " + (statIdx+1), statsValues[statIdx]);
				statIdx++;
			}
			while (statIdx < stats.childCount)
			{
				stats.GetChild(statIdx).gameObject.SetActive(false);
				statIdx ++;
			}
			
			
			return true;
		}


		private BundleTemplate GetBundle(string id)
		{
			foreach (BundleTemplate bundleTemplate in BundleTemplate.Templates)
			{
				// Returns the first template whose id matches and whose Items is not null.
				if (string.Equals(bundleTemplate.Id, id) && (bundleTemplate.Items != null))
				{
					return bundleTemplate;
				}
			}
			
			return null;
		}


		private List<ComponentTemplate> GetComponents(string[] ids)
		{
			List<ComponentTemplate> components = new List<ComponentTemplate>();
			// Skips ids that resolve to no template, so the result keeps the id order but can be
			// shorter.
			foreach (var idStr in ids)
			{
				ComponentTemplate template = ComponentTemplate.getComponentTemplate(idStr);
				if (template != null)
				{
					components.Add(template);
				}
			}
			return components;
		}

		private void SetupShopButton (BundleTemplate bundle)
		{
			Transform shopButton = m_promoTransform.getTransform("Button Purchase");
			string price = PurchaseManager.getLocalizedPrice (bundle.ProductId);
			// Sets the price label only when a localized price exists; otherwise the prefab's text
			// stays.
			if (shopButton != null && !string.IsNullOrEmpty(price))
			{
				NGUIUtils.setLabel(shopButton.gameObject, "Label", price);
			}
		}
		
		public override void Update()
		{
			base.Update ();
			
			m_time += m_timeStep;

			// Rotate the weapon to attract attention
			for (int i = 0; i < m_weaponsToRotate.Count; i++)
			{
				// With m_time 1.0 and offset 0.3: sin(1.3) ≈ 0.964, times 0.1 gives 0.0964, so Y ≈
				// 135 + 135 × 0.0964 ≈ 148.
				float yAngle = (float)(System.Math.Sin(m_time + m_rotationOffsetsTime[i]) * m_rotationDistanceRad[i]);
				Vector3 rot = m_originalRotationsDeg[i];
				m_weaponsToRotate[i].localRotation = Quaternion.Euler(rot.x, rot.y + rot.y * yAngle, rot.z);
			}

		}

		public override string getPrefab (Platform.Promotion promotion)
		{
			return "UI/Game/PromoWeapon2";
		}
		
		protected override void onPopupButton()
		{
			if(m_promotion!=null)
				m_promotion.track(Platform.Promotion.EStatsAction.Click,null);

			
			//Lock it from reclicking
			m_promoTransform.gameObject.setClick("Button Purchase",null);

			// If no bundle matches, no purchase starts and the button stays disabled.
			BundleTemplate bundle = GetBundle(m_promotion.getCustomParam("bundleid"));

			if (bundle != null)
				PurchaseManager.buy(bundle.ProductId, onPurchaseFinished);
		}


		private void onPurchaseFinished (string productId, int quantity, bool success, string data, double price, string currencyCode)
		{
			if (success)
			{
				if (m_purchaseData == null)
				{
					m_purchaseData = new Dictionary<string, object>();
				}
				m_purchaseData.Add("receipt", data);
				encashPromo();

				//open the selected weapon.
				continueToHangar();
			}	
			
			// Fires on both success and failure.
			if(OnAction!=null)
				OnAction();
		}


		private void continueToHangar()
		{
			// In the city, opens the hangar screen; anywhere else, hides the meta camera, creates
			// the mech bay and fades the screen in.
			if ((EState)combat.CombatState.Location == EState.City)
			{
				WorldDispatcher.onScreenOpened();
				HangarState.openHangar();
			}
			else
			{
				MetaCamera.Instance.Camera.enabled = false;	// MetaMap was turned off by WorldDispatcher.destroyScreen
				MechBayController.Create(false, null, null, null, "hangar_orb");
				FullScreenFade.FadeIn(0.2f, false, false);
			}
		}
		
		public override void Destroy()
		{
			base.Destroy();
		}

	}
}
