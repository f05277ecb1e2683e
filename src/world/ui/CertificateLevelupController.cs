/*
 * Opens the level-up screen for one certificate: Create looks the certificate up by type, gathers
 * its upgrade items, instantiates the level-up prefab and attaches this controller with the items
 * and close callback. Start then relabels the header and the unlocked container. The overrides
 * turn off the show-me option and mech unlocks and swap the subheader key.
 */
using System;
using settings;
using utils;

namespace world.ui
{
	public class CertificateLevelupController : LevelupController
	{
		public CertificateLevelupController()
		{
		}
		
		public static void Create(string certType, Action onClosed, Mech mech)
		{
			BalanceSettings.Certificate certificate = null;
			// The loop has no break, so when several certificates share a type the last match
			// wins; with no match nothing is created.
			foreach (var cert in BalanceSettings.Certificates)
			{
				if (cert.CertType != null && cert.CertType.Equals(certType))
				{
					certificate = cert;
				}
			}
			if (certificate == null)
			{
				return;
			}
			
			CertificateLevelupItems items = new CertificateLevelupItems();
			items.ShowLoadoutTemplates = false;
			items.Certificate = certificate;
			items.Mech = mech;
			items.getItems();
			
			var mainScreen = NGUIUtils.Create ("UI/Game/LevelUp", 1);
			var script = mainScreen.AddComponent<CertificateLevelupController>();
			script.MainScreen = mainScreen;
			script.m_onClosed = onClosed;
			script.m_levelUpItems = items;
			NGUIUtils.setTarget(mainScreen, mainScreen);
		}

		protected override void Start()
		{
			base.Start();
			utils.UnityUtils.SetLayer(MainScreen, NGUIUtils.LAYER_FOREGROUND);
			
			NGUIUtils.setLabel(MainScreen, "Label Header", Localizer.lookup("ui", "certificate_header"));
			
			var unlockedContainer = UnityUtils.getTransform(MainScreen, "Unlocked Container");
			NGUIUtils.setLabel(unlockedContainer.gameObject, "Label", Localizer.lookup("ui", "certificate_available"));
		}

		protected override bool displayShowMe(Player player)
		{
			return false;
		}

		protected override string SubHeader
		{
			get { return "certificate_subheader"; }
		}

		protected override bool ShowMechUnlocks
		{
			get { return false; }
		}
	}
}
