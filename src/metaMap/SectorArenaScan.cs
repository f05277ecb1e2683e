using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// Looks for an arena opponent (rpc.Meta.find_arena_enemy); the arena battle follows with the
	/// opponent the server found.
	/// </summary>
	public class SectorArenaScan : SectorState
	{
		public SectorArenaScan(int sectorId, string arena)
			: base(sectorId, arena, null)
		{
		}

		protected override string ModelUrl { get { return SectorArena.arenaModel(m_sectorId); } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override void request()
		{
			long time = now();
			send(rpc.Meta.find_arena_enemy(m_sectorId, next(Success), time), delegate(object reply)
			{
				next(Success, time, 0, readReply(reply, "eid", -1));
				updatePlayers();
				return true;
			});
		}
	}
}
