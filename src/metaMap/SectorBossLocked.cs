using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The zone's boss before the player reached it; it unlocks once the player owns a sector next
	/// to it.
	/// </summary>
	public class SectorBossLocked : SectorState
	{
		public SectorBossLocked(int sectorId, string toBoss)
			: base(sectorId, toBoss, null)
		{
		}

		protected override string ModelUrl { get { return SectorBoss.MODEL; } }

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
			createOptions(text("sectorBoss_locked"));
		}
	}
}
