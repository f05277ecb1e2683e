using System.Collections.Generic;
using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The black market before the player unlocked it. Its menu offers the unlock for
	/// MetaMap.SmuggerUnlockCost or for MetaMap.SmuggerUnlockPoints battle points; the payment goes
	/// to the server (rpc.Meta.pending_unlock_black_market) and the pending unlock follows.
	/// </summary>
	public class SectorBlackMarketLocked : SectorState
	{
		private const string MODEL = "Meta2/Prefabs/SectorBlackMarket3D";

		public SectorBlackMarketLocked(int sectorId, string pending)
			: base(sectorId, pending, null)
		{
		}

		protected override string ModelUrl { get { return MODEL; } }

		protected override Color getOutlineColor()
		{
			return LOCKED_OUTLINE;
		}

		protected override void onModelLoaded(GameObject model)
		{
			setCooldownMaterial(model);
		}

		public override void click()
		{
			SectorOptions options = createOptions(text("blackMarket_unlockDesc"));
			options.SubHeader = text("blackMarket_unlockHeader");
			options.ButtonLabels[0] = text("blackMarket_button2Header");
			options.ButtonCosts[0] = MetaMap.SmuggerUnlockCost;
			options.OnButton1 = unlockWithResources;
			options.ButtonLabels[1] = text("blackMarket_button1Header");
			options.ButtonXP[1] = MetaMap.SmuggerUnlockPoints;
			options.OnButton2 = unlockWithPoints;
		}

		private void unlockWithResources()
		{
			unlock(false);
		}

		private void unlockWithPoints()
		{
			unlock(true);
		}

		private void unlock(bool points)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["id"] = m_sectorId;
			data["state"] = next(Success);
			data["ts"] = now();
			data["p"] = points;
			send(rpc.Meta.pending_unlock_black_market(data, null, 0));
		}
	}
}
