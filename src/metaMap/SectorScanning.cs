using UnityEngine;
using Engine;
using entryPoint;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// A scan in progress, for the time its fields give. When it is over the server names the enemy
	/// found (rpc.Meta.scan_complete): the enemy state follows, or the failure target when none was
	/// found. With findNew set it looks for another enemy than the one in its fields.
	/// </summary>
	public class SectorScanning : SectorTimed
	{
		private const string MODEL = "Meta2/Prefabs/SectorScanning3D";

		private bool m_findNew;
		private int m_enemyId;

		public SectorScanning(int sectorId, string found, string notFound, bool findNew)
			: base(sectorId, found, notFound)
		{
			m_findNew = findNew;
		}

		protected override string ModelUrl { get { return MODEL; } }

		public override void deserialize(string[] data)
		{
			base.deserialize(data);
			m_enemyId = readInt(data, 2, -1);
		}

		protected override long defaultDuration()
		{
			return sector().ScanTime;
		}

		protected override bool complete(long currentTime, bool bribe)
		{
			send(rpc.Meta.scan_complete(m_sectorId, next(Success), m_enemyId, currentTime, null, m_findNew, null), delegate(object reply)
			{
				long enemyId = readReply(reply, "eid", -1);
				if (enemyId < 0)
				{
					next(Failure, currentTime, 0, m_enemyId);
					return false;
				}
				next(Success, currentTime, 0, enemyId);
				updatePlayers();
				return true;
			});
			return false;
		}
	}
}
