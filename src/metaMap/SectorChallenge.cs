using UnityEngine;
using Engine;
using entryPoint;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// An unlocked challenge: a battle whose win claims the sector. A rig challenge opens its own
	/// popup (world.ui.RigChallengeController) instead of the menu.
	/// </summary>
	public class SectorChallenge : SectorEnemy
	{
		private const string MODEL = "Meta2/Prefabs/SectorChallenge3D";

		public SectorChallenge(int sectorId, string toClaimed, string toCooldown)
			: base(sectorId, toClaimed, toCooldown, null, null)
		{
		}

		protected override string ModelUrl { get { return MODEL; } }

		public override void click()
		{
			MetaMap.Challenge challenge = MetaMap.activeChallenge(m_sectorId);
			if (challenge != null && MetaMap.isMechChallenge(m_sectorId))
			{
				showSelection();
				world.ui.RigChallengeController.Create(challenge, m_sectorId, m_enemyId);
			}
			else
			{
				base.click();
			}
		}
	}
}
