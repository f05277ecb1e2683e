using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// A sector the player owns. An enemy's revenge attack (success) or threat (failure) reaches it
	/// as the state the server stored.
	/// </summary>
	public class SectorClaimed : SectorState
	{
		private const string MODEL = "Meta2/Prefabs/SectorClaimed3D";

		public SectorClaimed(int sectorId, string toRevengeAttack, string toThreat)
			: base(sectorId, toRevengeAttack, toThreat)
		{
		}

		protected override string ModelUrl { get { return MODEL; } }

		protected override Color getOutlineColor()
		{
			return OWNED_OUTLINE;
		}

		public override State.EResult update(float time)
		{
			return followStored(time);
		}

		public override void click()
		{
			createOptions(text("sectorClaimed_body"));
		}
	}
}
