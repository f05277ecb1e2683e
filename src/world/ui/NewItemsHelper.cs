using System.Collections.Generic;

using settings;

namespace world.ui
{
	/// <summary>
	/// Which items the player can be shown: the store's items that are on sale to this player, and
	/// the components that a certificate unlocks for a rig.
	/// </summary>
	public class NewItemsHelper
	{
		/// <summary>
		/// True when the store shows the item (a structure or a boost) to the player: it is
		/// available to them (not a dev-only item outside the dev environment, and its store
		/// product, if any, is sold), and it is what a player builds: the root of its upgrade chain
		/// (the levels above it are reached by upgrading).
		/// </summary>
		public static bool isVisibleInStore(Player player, ObjectTemplate template)
		{
			return template != null && template.isAvailable(player) && UpgradeMatrix.getRoot(template.Id) == template.Id;
		}

		/// <summary>
		/// The components that the certificate unlocks on the rig: those whose certificate types
		/// hold the certificate's type, when the certificate is valid for the rig's template.
		/// </summary>
		public static List<ObjectTemplate> GetCertificateUpgrades(Mech mech, BalanceSettings.Certificate certificate)
		{
			List<ObjectTemplate> upgrades = new List<ObjectTemplate>();
			if (mech == null || certificate == null || !certificate.validForMech(mech.Template) || ComponentTemplate.ComponentTemplates == null)
			{
				return upgrades;
			}

			foreach (ComponentTemplate component in ComponentTemplate.ComponentTemplates.Values)
			{
				if (component.CertTypes != null && System.Array.IndexOf(component.CertTypes, certificate.CertType) >= 0)
				{
					upgrades.Add(component);
				}
			}
			return upgrades;
		}
	}
}
