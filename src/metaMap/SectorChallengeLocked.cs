using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// A challenge that is not active yet; it unlocks once MetaMap.activeChallenge names one for
	/// the sector.
	/// </summary>
	public class SectorChallengeLocked : SectorState
	{
		public SectorChallengeLocked(int sectorId, string toUnlocked)
			: base(sectorId, toUnlocked, null)
		{
		}

		protected override Color getOutlineColor()
		{
			return LOCKED_OUTLINE;
		}

		public override State.EResult update(float time)
		{
			string key = pollStored(time);
			if (key != null && (key == Success || MetaMap.activeChallenge(m_sectorId) != null))
			{
				return State.EResult.ESuccess;
			}
			return State.EResult.EContinue;
		}

		public override void click()
		{
			createOptions(text("sectorChallenge_locked"));
		}
	}
}
