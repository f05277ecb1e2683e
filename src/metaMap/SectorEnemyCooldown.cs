using UnityEngine;
using Engine;
using entryPoint;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The cooldown after a lost battle, for the time its fields give; the enemy (the field after
	/// the duration) waits behind it. The menu offers to end it at the attack's cost. When it ends
	/// the server is told (rpc.Meta.cooldown) and the enemy can be attacked again.
	/// </summary>
	public class SectorEnemyCooldown : SectorTimed
	{
		private int m_enemyId;

		public SectorEnemyCooldown(int sectorId, string enemy)
			: base(sectorId, enemy, null)
		{
		}

		protected override string ModelUrl { get { return SectorEnemy.ENEMY_MODEL; } }

		protected override Color getOutlineColor()
		{
			return LOCKED_OUTLINE;
		}

		public override void deserialize(string[] data)
		{
			base.deserialize(data);
			m_enemyId = readInt(data, 2, -1);
		}

		protected override long defaultDuration()
		{
			return sector().Cooldown;
		}

		protected override void onModelLoaded(GameObject model)
		{
			base.onModelLoaded(model);
			setCooldownMaterial(model);
		}

		public override void click()
		{
			SectorOptions options = createTimedOptions();
			options.ButtonLabels[0] = text("sectorCooldown_bribe");
			options.ButtonCosts[0] = MetaMap.getAttackCost(player().CommandRank);
			options.OnButton1 = payBribe;
		}

		// The player pays the attack's cost to end the cooldown; with too little, the missing
		// resources are offered first.
		private void payBribe()
		{
			int[] cost = MetaMap.getAttackCost(player().CommandRank);
			world.Player.EBuyResult result = player().spend(cost, world.Player.EUpdateResourcesContext.MetaBribeCooldownTimer);
			if (result == world.Player.EBuyResult.Success)
			{
				bribe();
			}
			else if (result == world.Player.EBuyResult.NoCash)
			{
				world.ui.PurchaseResourcesController.Create(cost, "notices:meta_cooldownNoCash", onPurchasedResources);
			}
		}

		private void onPurchasedResources(world.ui.PurchaseResourcesController.EResult result, object data)
		{
			if (result == world.ui.PurchaseResourcesController.EResult.Success)
			{
				payBribe();
			}
		}

		protected override bool complete(long currentTime, bool bribe)
		{
			// A bribe was paid on the player's side already: the server takes the same.
			send(rpc.Meta.cooldown(m_sectorId, next(Success, currentTime, 0, m_enemyId), currentTime, bribe, bribe ? player().resources() : null));
			return false;
		}
	}
}
