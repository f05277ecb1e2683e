using Engine;
using settings;
using UnityEngine;
using utils;
using world;
using world.ui;

namespace Game
{
	/// <summary>
	/// The research tree's button for a certificate: it lets the mech use a part that needs it. The
	/// button shows whether the mech holds it, and a click tells what it unlocks and how it is
	/// earned.
	/// </summary>
	public class CertificateUnlockHandler : TierGrid.Handler
	{
		public BalanceSettings.Certificate Certificate;
		public Mech Mech;

		private bool m_owned;
		private bool m_available;

		public CertificateUnlockHandler(GameObject button, TierPage page, bool owned, bool available) : base(button, page)
		{
			m_owned = owned;
			m_available = available;
		}

		private ComponentTemplate Template
		{
			get
			{
				ComponentTemplate template = null;
				if (Certificate.Template != null)
				{
					ComponentTemplate.ComponentTemplates.TryGetValue(Certificate.Template, out template);
				}
				return template;
			}
		}

		public override void init()
		{
			if (m_disposed)
			{
				return;
			}

			TierPage.EColor c = m_owned ? TierPage.EColor.Owned : m_available ? TierPage.EColor.Available : TierPage.EColor.Unavailable;
			Layer = m_page.color(Button.transform, c).gameObject;

			ComponentTemplate template = Template;
			activateLabel(true);
			NGUIUtils.setLabel(Button, "Label", template != null ? template.Name : Certificate.CertType, TierGrid.textColor(c));
			setIcon("ic_Certificate", m_owned, m_available);

			if (MechUpgradeGrid.FocusCertificate == Certificate)
			{
				addZing();
			}
		}

		public override bool has(ComponentTemplate template)
		{
			return template != null && template.Id == Certificate.Template;
		}

		/// <summary>
		/// An available certificate is offered for its RequiredXP; the others tell what they are.
		/// </summary>
		protected override void clicked()
		{
			string key = m_owned ? "tierscreen_certificateOwned" : m_available ? "tierscreen_certificateAvailable" : "tierscreen_certificateLocked";
			ComponentTemplate template = Template;
			string name = template != null ? template.Name : Certificate.CertType;

			bool buy = m_available && !m_owned;
			PopupLayer popup = new PopupLayer(Localizer.lookup("notices", key, Localizer.sub("value", name)), buy ? PopupLayer.EType.YesNo : PopupLayer.EType.Ok, buy ? onBuyQuery : (PopupLayer.onResult)null, null);
			popup.Header = name;
			popup.Icon = "ic_Certificate";
			popup.Target = world.ui.mechbay.ResearchBay.getTarget();
			popup.AdditionalCameras.Add(NGUIUtils.UiCam);
			LayerManager.Current.addLayer(popup);
		}

		/// <summary>
		/// Pays the certificate's battle points, gives it to the mech, tells the server, and shows
		/// what it unlocks.
		/// </summary>
		private void onBuyQuery(PopupLayer.EResult result, object data)
		{
			if (result != PopupLayer.EResult.Yes)
			{
				return;
			}
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			if (player.Tier.Points < Certificate.RequiredXP)
			{
				CostUtils.showNotEnoughBattlePointsPopup();
				return;
			}
			player.Tier.Points -= Certificate.RequiredXP;

			if (UI.UIDispatcher.Instance.OnUpdatePlayerUI != null)
			{
				UI.UIDispatcher.Instance.OnUpdatePlayerUI();
			}
			player.MechData.addCertificate(Mech.Id, Certificate.CertType);
			rpc.Mechs.buyCertificate(Mech.Id, Certificate.CertType, player.Tier.Points);
			Engine.audio.AudioManager.Instance.queue("researchPurchase", 0);
			CertificateLevelupController.Create(Certificate.CertType, onLevelUpClosed, Mech);
		}

		/// <summary>
		/// Once the certificate's screen closes, the page shows it owned.
		/// </summary>
		private void onLevelUpClosed()
		{
			if (UI.UIDispatcher.Instance.OnRefreshTierPage != null)
			{
				UI.UIDispatcher.Instance.OnRefreshTierPage(m_page);
			}
		}
	}
}
