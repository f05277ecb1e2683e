using UnityEngine;
using Engine;
using entryPoint;
using settings;
using utils;
using combat;

namespace metaMap
{
	/// <summary>
	/// An enemy threatens the player's sector: a defence battle (CombatState.EType.Threat) whose
	/// win keeps the sector and whose loss hands it to the enemy; the server may renew the threat
	/// (the third target).
	/// </summary>
	public class SectorThreat : SectorEnemy
	{
		private const string MODEL = "Meta2/Prefabs/SectorThreat3D";
		private static readonly Color THREAT_OUTLINE = new Color(1f, 0.5f, 0f, 1f);

		public SectorThreat(int sectorId, string toClaimed, string toEnemy, string toThreat)
			: base(sectorId, toClaimed, toEnemy, null, toThreat)
		{
		}

		protected override string ModelUrl { get { return MODEL; } }

		protected override Color getOutlineColor()
		{
			return THREAT_OUTLINE;
		}

		protected override CombatState.EType getType()
		{
			return CombatState.EType.Threat;
		}
	}
}
