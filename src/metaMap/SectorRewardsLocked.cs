using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// A reward (operation) sector the player cannot use; its rewards become available once the
	/// player owns a sector next to it.
	/// </summary>
	public class SectorRewardsLocked : SectorState
	{
		public SectorRewardsLocked(int sectorId, string pendingRewards)
			: base(sectorId, pendingRewards, null)
		{
		}

		protected override string ModelUrl { get { return sector().operationModelURL(); } }

		protected override Color getOutlineColor()
		{
			return LOCKED_OUTLINE;
		}

		protected override void onModelLoaded(GameObject model)
		{
			setCooldownMaterial(model);
		}

		public override State.EResult update(float time)
		{
			string key = pollStored(time);
			if (key != null && (key == Success || neighbourOwned()))
			{
				return State.EResult.ESuccess;
			}
			return State.EResult.EContinue;
		}

		public override void click()
		{
			createOptions(text("sectorRewards_locked"));
		}
	}
}
