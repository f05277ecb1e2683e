using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// A sector the player cannot reach yet (also the NPC sectors). It is unlocked (success) once
	/// the player owns a sector next to it or the server stored the unlock; the black market
	/// landing on it (the server stores the failure key) leads into the black market target chain.
	/// </summary>
	public class SectorNone : SectorState
	{
		public SectorNone(int sectorId, string unlocked, string blackMarketTarget)
			: base(sectorId, unlocked, blackMarketTarget)
		{
		}

		protected override Color getOutlineColor()
		{
			return LOCKED_OUTLINE;
		}

		public override State.EResult update(float time)
		{
			string key = pollStored(time);
			if (key == null)
			{
				return State.EResult.EContinue;
			}

			if (key == Failure)
			{
				handOver(StoredFields);
				return State.EResult.EFailure;
			}
			return (key == Success || neighbourOwned()) ? State.EResult.ESuccess : State.EResult.EContinue;
		}

		public override void click()
		{
			createOptions(text("sectorNone_body"));
		}
	}
}
