using System.Collections.Generic;
using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The black market before the player unlocked it. Its menu opens the smuggler's popup, which
	/// offers the unlock for MetaMap.SmuggerUnlockCost or for MetaMap.SmuggerUnlockPoints battle
	/// points and takes them from the player; the payment goes to the server with the player's
	/// resources and points after it (rpc.Meta.pending_unlock_black_market) and the pending unlock
	/// follows.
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
			options.ButtonLabels[0] = text("blackMarket_unlockConfirmHeader");
			options.OnButton1 = openUnlock;
		}

		// The smuggler's popup takes the payment on the player's side (or sends the player to buy
		// what is missing) and grants the unlock's items.
		private void openUnlock()
		{
			SmugglerPopupController.Create(m_sectorId, onUnlock);
		}

		private void onUnlock(bool success, bool points)
		{
			if (!success)
			{
				return;
			}
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["id"] = m_sectorId;
			data["state"] = next(Success);
			data["ts"] = now();
			data["p"] = points;
			send(rpc.Meta.pending_unlock_black_market(data, player().resources(), points ? player().Tier.Points : 0));
		}
	}
}
