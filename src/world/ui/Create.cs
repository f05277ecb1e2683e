using UnityEngine;
using UI;
using settings;
using utils;

namespace world.ui
{
	/// <summary>
	/// The page on which a player without an alliance founds one: the fields of Edit with the name
	/// free to type, for settings.AllianceCreateCost. A player who lacks the cost is offered the
	/// missing resources; once the server has made the alliance, its cost is taken and the
	/// alliance screen shows it.
	/// </summary>
	public class Create : Edit
	{
		public Create(Transform parent, AllianceScreenController controller) : base(parent, controller)
		{
		}

		protected override string ActionName
		{
			get { return "alliance_create"; }
		}

		protected override int[] ActionCost
		{
			get { return Settings.AllianceCreateCost; }
		}

		protected override string DefaultName
		{
			get { return Localizer.lookup("alliances", "create_defaultName", null); }
		}

		protected override bool AllowNameEdit
		{
			get { return true; }
		}

		protected override string ButtonHeader
		{
			get { return Localizer.lookup("ui", ActionName, null); }
		}

		protected override void onAction()
		{
			if (m_waiting || !validate())
			{
				return;
			}
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			if (player.canBuy(ActionCost) != Player.EBuyResult.Success)
			{
				PurchaseResourcesController.Create(ActionCost, "notices:alliance_createNoCash", onPurchased);
				return;
			}
			m_waiting = true;
			UIDispatcher.Instance.OnLoading(true);
			string name = getName();
			world.alliance.Alliance.createAndModify(name, name, null, InvitationalLevel, m_badgeData, m_region, MinRating, onCreated);
		}

		void onPurchased(PurchaseResourcesController.EResult result, object data)
		{
			updateCost();
		}

		void onCreated(world.alliance.AllianceResult result)
		{
			m_waiting = false;
			UIDispatcher.Instance.OnLoading(false);
			if (result.isOK())
			{
				Player.getPlayer(UserSerialization.ELocation.Home).spend(ActionCost, Player.EUpdateResourcesContext.AllianceCreate);
			}
			JoinFlowHelper.onJoinResult(result, onJoined);
		}

		void onJoined(bool success)
		{
			if (success && m_controller != null)
			{
				m_controller.restart();
			}
		}
	}
}
