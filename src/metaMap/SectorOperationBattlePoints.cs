using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// An operation that yields battle points (MetaMap.getOperationBattlePoints); when it is over
	/// they are collected (rpc.Meta.operation_collect) and its cooldown follows.
	/// </summary>
	public class SectorOperationBattlePoints : SectorOperation
	{
		public SectorOperationBattlePoints(int sectorId, string cooldown, string pendingLocked)
			: base(sectorId, cooldown, pendingLocked)
		{
		}

		public override void click()
		{
			SectorOptions options = createTimedOptions();
			options.SubHeader = Localizer.lookup("meta", "sectorOperation_battlePoints", Localizer.sub("value", MetaMap.getOperationBattlePoints(m_sectorId).ToString()));
		}

		protected override bool complete(long currentTime, bool bribe)
		{
			long cooldown = sector().Cooldown;
			send(rpc.Meta.operation_collect(m_sectorId, next(Success, currentTime, cooldown, -1), null, currentTime, null));
			return false;
		}
	}
}
