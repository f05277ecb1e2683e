using System.Collections.Generic;
using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The arena's cooldown is over: asks the server for the next round (rpc.Meta.pending_arena),
	/// then goes back to the search for an opponent.
	/// </summary>
	public class SectorPendingArena : SectorState
	{
		private bool m_win;

		public SectorPendingArena(int sectorId, string toArena, bool win)
			: base(sectorId, toArena, null)
		{
			m_win = win;
		}

		protected override string ModelUrl { get { return SectorArena.arenaModel(m_sectorId); } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override void request()
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["id"] = m_sectorId;
			data["state"] = next(Success);
			data["ts"] = now();
			data["w"] = m_win;
			send(rpc.Meta.pending_arena(data));
		}
	}
}
