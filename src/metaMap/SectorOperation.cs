using UnityEngine;
using Engine;
using entryPoint;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// An operation in progress, for the time its fields give (the duration of the sector's
	/// operation level); then the pending operation reports it. When the player no longer owns a
	/// sector next to it the rewards lock (failure).
	/// </summary>
	public class SectorOperation : SectorTimed
	{
		public SectorOperation(int sectorId, string pendingOperation, string pendingLocked)
			: base(sectorId, pendingOperation, pendingLocked)
		{
		}

		protected override string ModelUrl { get { return sector().operationModelURL(); } }

		protected override Color getOutlineColor()
		{
			return OWNED_OUTLINE;
		}

		protected override long defaultDuration()
		{
			return (long)MetaMap.getOperationLevel(m_sectorId, metaData().getSectorLevel(m_sectorId)).Duration;
		}

		public override State.EResult update(float time)
		{
			string key = pollStored(time);
			if (key != null && (key == Failure || !neighbourOwned()))
			{
				next(Failure);
				return State.EResult.EFailure;
			}
			return base.update(time);
		}

		protected override bool complete(long currentTime, bool bribe)
		{
			next(Success);
			return true;
		}
	}
}
