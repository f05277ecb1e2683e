/*
 * Builds the item list for a certificate level-up: getItems replaces m_itemControllers with one
 * component-flagged controller per upgrade template, so Mech and Certificate must be set first.
 */
using System.Collections.Generic;
using settings;

namespace world.ui
{
	public class CertificateLevelupItems : LevelupItems
	{
		public Mech Mech;
		public BalanceSettings.Certificate Certificate;
		
		public CertificateLevelupItems()
		{
		}

		public override void getItems()
		{
			m_itemControllers = new List<ItemController>();
			List<ObjectTemplate> items = 
				world.ui.NewItemsHelper.GetCertificateUpgrades(Mech, Certificate);
			foreach (ObjectTemplate item in items) 
			{
				ItemController ic = new ItemController();
				ic.ObjectTemplate = item;
				ic.Component = true;
				m_itemControllers.Add(ic);
			}
		}
	}
}
