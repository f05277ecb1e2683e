using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// An operation that raises the player's influence (MetaMap.getOperationInfluence); when it is
	/// over it is collected (rpc.Meta.operation_collect) and its cooldown follows.
	/// </summary>
	public class SectorOperationInfluence : SectorOperation
	{
		public SectorOperationInfluence(int sectorId, string cooldown, string pendingLocked)
			: base(sectorId, cooldown, pendingLocked)
		{
		}

		public override void click()
		{
			SectorOptions options = createTimedOptions();
			options.SubHeader = Localizer.lookup("meta", "sectorOperation_influence", Localizer.sub("value", MetaMap.getOperationInfluence(m_sectorId, MetaMap.OperationInfluence.Attack).ToString()));
		}

		protected override bool complete(long currentTime, bool bribe)
		{
			long cooldown = sector().Cooldown;
			send(rpc.Meta.operation_collect(m_sectorId, next(Success, currentTime, cooldown, -1), null, currentTime, null));
			return false;
		}
	}
}
