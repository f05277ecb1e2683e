/*
 * Shows a merit reward row: updateData shows the reward rung and fills in the name, description
 * and reward from the given template. It also shows how many rewards with that template id the
 * home player holds, looked up by the id as a string.
 */
using settings;
using utils;
using UI;

namespace world.ui
{
	public class RewardInboxItemHandler : InboxItemHandler
	{
		private MeritTemplate m_template = null;

		public RewardInboxItemHandler(object messageData, MeritTemplate template) : 
			base(messageData)
		{
			m_template = template;
		}

		public override void updateData(UnityEngine.Transform container)
		{
			base.updateData(container);
			showChildsByTopic(InboxTopic.Reward);
			
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);

			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label Name", m_template.Locale);
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label Desc", m_template.Desc);
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label PlayerName", m_template.Reward.ToString());
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label Count", player.Rewards.count(m_template.Id.ToString()).ToString());
		}
	}
}
