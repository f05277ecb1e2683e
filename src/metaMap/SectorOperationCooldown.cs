using UnityEngine;
using Engine;
using entryPoint;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The operation rests for the time its fields give; then the rewards are available again, or
	/// locked when the player no longer owns a sector next to it.
	/// </summary>
	public class SectorOperationCooldown : SectorTimed
	{
		public SectorOperationCooldown(int sectorId, string rewards, string rewardsLocked)
			: base(sectorId, rewards, rewardsLocked)
		{
		}

		protected override string ModelUrl { get { return sector().operationModelURL(); } }

		protected override Color getOutlineColor()
		{
			return LOCKED_OUTLINE;
		}

		protected override long defaultDuration()
		{
			return sector().Cooldown;
		}

		protected override void onModelLoaded(GameObject model)
		{
			base.onModelLoaded(model);
			setCooldownMaterial(model);
		}

		protected override bool complete(long currentTime, bool bribe)
		{
			bool owned = neighbourOwned();
			send(rpc.Meta.set_sector_state(m_sectorId, next(owned ? Success : Failure), currentTime), delegate(object reply)
			{
				return owned;
			});
			return false;
		}
	}
}
