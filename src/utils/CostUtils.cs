using System.Collections.Generic;
using UnityEngine;

using Engine;
using settings;
using world;

namespace utils
{
	/// <summary>
	/// Costs as the game keeps them: one amount per resource type (phazon, credits, influence, in
	/// the order of the Player.RESOURCE_ constants). Builds the influence cost of skipping a
	/// wait, prices repairs and upgrades of rigs by their remaining time, checks amounts against
	/// the storage caps and fills the purchase buttons.
	/// </summary>
	public class CostUtils
	{
		/// <summary>
		/// A cost of the given amount of influence, the premium currency that every skip, bribe
		/// and store price is paid in. createCosts(0) is a cost of nothing.
		/// </summary>
		public static int[] createCosts(int influence)
		{
			int[] costs = new int[Player.RESOURCE_COUNT];
			costs[Player.RESOURCE_INFLUENCE] = influence;
			return costs;
		}

		/// <summary>
		/// How many resource types the cost asks for: {0, 50, 0} is 1, {20, 50, 0} is 2.
		/// </summary>
		public static int numCosts(int[] costs)
		{
			int count = 0;
			if (costs != null)
			{
				foreach (int c in costs)
				{
					if (c != 0)
					{
						++count;
					}
				}
			}
			return count;
		}

		/// <summary>
		/// The resource type of the first amount that is not zero, or -1 when there is none.
		/// </summary>
		public static int nonZeroIndex(int[] costs)
		{
			if (costs != null)
			{
				for (int i = 0; i < costs.Length; ++i)
				{
					if (costs[i] != 0)
					{
						return i;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// The first amount that is not zero, or 0 when there is none.
		/// </summary>
		public static int nonZeroCost(int[] costs)
		{
			int index = nonZeroIndex(costs);
			return index >= 0 ? costs[index] : 0;
		}

		#region Repairs and upgrades

		/// <summary>
		/// The influence that skipping a rig's repair costs, when the rig belongs to one of the
		/// bribe groups set in groups (bits of ApplicationSettings.EBribeGroupMemberships): a rig
		/// being repaired is Partial, a destroyed rig Full, a damaged rig Shown. A rig in none of
		/// them, or without damage, costs nothing. The time left is the rig's repair time for the
		/// damage it still has, priced as Settings.mechRepairBribeCosts prices a wait.
		/// </summary>
		public static int getRepairCost(Mech mech, int groups)
		{
			if (mech == null)
			{
				return 0;
			}

			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			float damage = player.MechData.getDamagePercent(mech.Id);
			if (damage <= 0f)
			{
				return 0;
			}

			ApplicationSettings.EBribeGroupMemberships group;
			if (player.isBeingRepaired(mech.Id))
			{
				group = ApplicationSettings.EBribeGroupMemberships.Partial;
			}
			else if (damage >= 1f)
			{
				group = ApplicationSettings.EBribeGroupMemberships.Full;
			}
			else
			{
				group = ApplicationSettings.EBribeGroupMemberships.Shown;
			}

			if (!Bits.isSet(groups, (int)group))
			{
				return 0;
			}

			int seconds = Mathf.CeilToInt(mech.repairTime() * damage);
			return Settings.mechRepairBribeCosts(seconds);
		}

		/// <summary>
		/// The sum of the rigs' repair costs, so that a group can be paid in parts.
		/// </summary>
		public static int getRepairCost(List<Mech> mechs, int groups)
		{
			int cost = 0;
			if (mechs != null)
			{
				foreach (Mech mech in mechs)
				{
					cost += getRepairCost(mech, groups);
				}
			}
			return cost;
		}

		/// <summary>
		/// The cost of skipping the repair of every rig given, whatever its group.
		/// </summary>
		public static int[] repairCosts(List<Mech> mechs)
		{
			return createCosts(getRepairCost(mechs, Bits.createBits(
				(int)ApplicationSettings.EBribeGroupMemberships.Shown,
				(int)ApplicationSettings.EBribeGroupMemberships.Full,
				(int)ApplicationSettings.EBribeGroupMemberships.Partial)));
		}

		/// <summary>
		/// The influence that finishing a rig's upgrade now costs: its remaining upgrade time,
		/// priced as Settings.mechUpgradeBribeCosts prices a wait. A rig that is not upgrading
		/// costs nothing.
		/// </summary>
		public static int getUpgradeCost(Mech mech)
		{
			if (mech == null)
			{
				return 0;
			}

			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			if (!player.MechData.isUpgrading(mech))
			{
				return 0;
			}

			float progress = 0f;
			long seconds = player.MechData.getRemainingUpgradeTime(mech, out progress);
			return Settings.mechUpgradeBribeCosts((int)seconds);
		}

		#endregion

		#region Storage caps

		/// <summary>
		/// True when every resource that the amounts would add is already at its cap, so
		/// nothing of it can be kept.
		/// </summary>
		public static bool playerAtCap(int[] amounts)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int[] caps = Settings.calculateResourceCaps();

			bool any = false;
			for (int i = 0; i < amounts.Length && i < caps.Length; ++i)
			{
				if (amounts[i] > 0)
				{
					any = true;
					if (player.getResource(i) < caps[i])
					{
						return false;
					}
				}
			}
			return any;
		}

		/// <summary>
		/// True when adding the amounts would take some resource above its cap.
		/// </summary>
		public static bool willGoOverCap(int[] amounts)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int[] caps = Settings.calculateResourceCaps();

			for (int i = 0; i < amounts.Length && i < caps.Length; ++i)
			{
				if (amounts[i] > 0 && player.getResource(i) + amounts[i] > caps[i])
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The amounts cut down to what still fits under the caps; for a cap of 1000 and 900
		/// held, {500, 0, 0} becomes {100, 0, 0}. Resources without a cap are kept whole.
		/// </summary>
		public static int[] cappedAmount(int[] amounts)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int[] caps = Settings.calculateResourceCaps();

			int[] capped = (int[])amounts.Clone();
			for (int i = 0; i < capped.Length && i < caps.Length; ++i)
			{
				if (capped[i] > 0)
				{
					int room = Mathf.Max(0, caps[i] - player.getResource(i));
					capped[i] = Mathf.Min(capped[i], room);
				}
			}
			return capped;
		}

		#endregion

		#region UI

		/// <summary>
		/// Tells the player that the battle points (tier points) fall short; onClosed hears the
		/// popup close.
		/// </summary>
		public static void showNotEnoughBattlePointsPopup(PopupLayer.onResult onClosed = null)
		{
			PopupLayer popup = new PopupLayer(Localizer.lookup("notices", "notEnoughBattlePoints"), PopupLayer.EType.Ok, onClosed, null);
			popup.Header = Localizer.lookup("notices", "notEnoughBattlePointsHeader");
			popup.Model = "Resources/Prefabs/XP_01";
			popup.AdditionalCameras.Add(NGUIUtils.UiCam);
			LayerManager.Current.addLayer(popup);
		}

		/// <summary>
		/// Shows the cost on a purchase button: one or two resource slots, each with its amount
		/// and icon. With showAffordable the shown button is tinted as disabled while the player
		/// cannot pay the cost; it stays clickable, so the missing resources can be bought.
		/// </summary>
		public static void updatePurchaseButton(GameObject button, int[] cost, bool showAffordable = false)
		{
			GameObject shown = UnityUtils.updateCostButton(button, cost, 0, null);
			if (!showAffordable || shown == null)
			{
				return;
			}

			UIButton uiButton = shown.GetComponent<UIButton>();
			if (uiButton != null)
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				bool affordable = player.canBuy(cost) == Player.EBuyResult.Success;
				uiButton.defaultColor = affordable ? Color.white : uiButton.disabledColor;
			}
		}

		#endregion
	}
}
