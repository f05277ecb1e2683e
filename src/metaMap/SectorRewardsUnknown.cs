using System.Collections.Generic;
using UnityEngine;
using Engine;
using entryPoint;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// A reward sector the player has not found yet; it shows itself (locked) once the player owns
	/// a sector next to it.
	/// </summary>
	public class SectorRewardsUnknown : SectorState
	{
		public SectorRewardsUnknown(int sectorId, string toLocked)
			: base(sectorId, toLocked, null)
		{
		}

		protected override Color getOutlineColor()
		{
			return LOCKED_OUTLINE;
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
			createOptions(text("sectorRewards_unknown"));
		}
	}
}
