using UnityEngine;
using Engine;
using entryPoint;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The black market visits this sector for the time its fields give; its goods are sold in the
	/// store (SmugglerStoreController), which its menu opens, meanwhile. When the visit is over the
	/// market closes.
	/// </summary>
	public class SectorBlackMarketTarget : SectorTimed
	{
		private const string MODEL = "Meta2/Prefabs/SectorBlackMarketTarget3D";

		public SectorBlackMarketTarget(int sectorId, string pendingClose)
			: base(sectorId, pendingClose, null)
		{
		}

		protected override string ModelUrl { get { return MODEL; } }

		public override void click()
		{
			SectorOptions options = createTimedOptions();
			options.SubHeader = text("blackMarket_title");
			options.ButtonLabels[0] = text("blackMarket_store");
			options.OnButton1 = openStore;
		}

		private void openStore()
		{
			SmugglerStoreController.Create(m_sectorId, Timer.StartTime, getMatureTime(), MetaMapDispatcher.sectorOptions);
		}
	}
}
