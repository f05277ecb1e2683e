using combat;
using world;

namespace metaMap
{
	public partial class MetaMapDispatcher
	{
		/// <summary>
		/// The player attacks the enemy of a sector: the combat state takes the enemy, the sector
		/// and the kind of battle, the map is left and the enemy's base is scouted before the fight.
		/// </summary>
		public void OnAttack(int enemyId, int sectorId, CombatState.EType type)
		{
			CombatState.TargetUserId = enemyId;
			CombatState.MetaSectorId = sectorId;
			CombatState.Type = type;
			leave();
			LoadSceneInstance.LoadScene(LoadSceneInstance.ESceneType.Scout);
		}
	}
}
