using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// An operation's rewards (MetaMap.getOperationReward) wait to be collected; the menu collects
	/// them (rpc.Meta.operation_collect) and the operation's cooldown follows.
	/// </summary>
	public class SectorOperationCollect : SectorState
	{
		public SectorOperationCollect(int sectorId, string cooldown)
			: base(sectorId, cooldown, null)
		{
		}

		protected override string ModelUrl { get { return sector().operationModelURL(); } }

		protected override Color getOutlineColor()
		{
			return OWNED_OUTLINE;
		}

		public override void click()
		{
			SectorOptions options = createOptions(text("sectorOperation_collectBody"));
			int[] reward = MetaMap.getOperationReward(m_sectorId);
			for (int i = 0; reward != null && i < reward.Length; ++i)
			{
				if (reward[i] != 0)
				{
					options.StatValues.Add(TextUtils.getResourceString(i, reward[i]));
					options.StatIcons.Add(SectorOptions.getIconFromResourceIndex(i));
				}
			}
			options.ButtonLabels[0] = text("sectorOperation_collect");
			options.OnButton1 = request;
		}

		protected override void request()
		{
			long time = now();
			long cooldown = sector().Cooldown;
			int[] reward = MetaMap.getOperationReward(m_sectorId);
			// The player's resources with the reward, as the server counts them once it gave it; the
			// reward is the player's once the server answers.
			int[] resources = player().resources();
			for (int i = 0; reward != null && i < reward.Length && i < resources.Length; ++i)
			{
				resources[i] += reward[i];
			}
			send(rpc.Meta.operation_collect(m_sectorId, next(Success, time, cooldown, -1), reward, time, resources), delegate(object reply)
			{
				for (int i = 0; reward != null && i < reward.Length; ++i)
				{
					if (reward[i] != 0)
					{
						player().updateResources(i, reward[i], world.Player.EUpdateResourcesContext.MetaOperationReward);
					}
				}
				return true;
			});
		}
	}
}
