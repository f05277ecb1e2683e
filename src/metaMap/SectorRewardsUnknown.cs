using UnityEngine;
using Engine;
using settings;
using utils;
using metaMap.zone;

namespace metaMap
{
	/// <summary>
	/// A reward sector the player has not found yet; it shows itself (locked) once its zone is
	/// open.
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
			if (key != null && (key == Success || metaData().getSectorZoneType(m_sectorId) != ESubZoneType.Locked))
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
