using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// Unlocks the arena on the server (rpc.Meta.arena_unlock) and moves on once it answers.
	/// </summary>
	public class SectorArenaPendingUnlock : SectorState
	{
		public SectorArenaPendingUnlock(int sectorId, string toUnlocked)
			: base(sectorId, toUnlocked, null)
		{
		}

		protected override string ModelUrl { get { return SectorArena.arenaModel(m_sectorId); } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override void request()
		{
			send(rpc.Meta.arena_unlock(m_sectorId, next(Success), now()));
		}
	}
}
