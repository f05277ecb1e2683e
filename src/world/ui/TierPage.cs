using Game;
using settings;
using UnityEngine;
using utils;
using world.ui.mechbay;

namespace world.ui
{
	/// <summary>
	/// One page of the research screen: the research tree of a mech for one command rank. The
	/// research screen recycles its items, so a page is bound to an item with update and let go
	/// with set(null); the tree is built in updateUI and rebuilt whenever research changes.
	/// </summary>
	public class TierPage
	{
		/// <summary>
		/// The states of a research button; each has a child of that name on the button.
		/// </summary>
		public enum EColor
		{
			Owned,
			Available,
			Upgrading,
			Unavailable,
		}

		private int m_commandRank;
		private Transform m_item;
		private TierGrid m_grid;
		private TierScreenController.EType m_type;
		private Mech m_mech;

		public TierPage(int commandRank, Transform item)
		{
			m_commandRank = commandRank;
			m_item = item;
		}

		public void setType(TierScreenController.EType type, Mech mech)
		{
			m_type = type;
			m_mech = mech;
		}

		/// <summary>
		/// Binds the page to item, showing the tree of commandRank.
		/// </summary>
		public void update(Transform item, int commandRank)
		{
			set(item);
			m_commandRank = commandRank;
			updateUI();
		}

		/// <summary>
		/// Lets go of the bound item; null leaves the page unbound.
		/// </summary>
		public void set(Transform item)
		{
			disposeGrid();
			m_item = item;
		}

		public bool has(Transform item)
		{
			return item != null && m_item == item;
		}

		/// <summary>
		/// True when a button of this page is for one of the given items.
		/// </summary>
		public bool has(ComponentTemplate componentTemplate, PowerTemplate powerTemplate, BalanceSettings.SlotLevel slotLevel, BalanceSettings.MechSlot mechSlot, BalanceSettings.LoadoutSlot loadoutSlot)
		{
			return m_grid != null && m_grid.has(componentTemplate, powerTemplate, slotLevel, mechSlot, loadoutSlot);
		}

		/// <summary>
		/// Builds the tree again from the player's data.
		/// </summary>
		public void updateUI()
		{
			if (m_item == null || m_mech == null)
			{
				return;
			}
			disposeGrid();

			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			NGUIUtils.setLabel(m_item.gameObject, "Label Rank", m_commandRank.ToString());
			UnityUtils.setActive(UnityUtils.getTransform(m_item.gameObject, "Locked"), player.CommandRank < m_commandRank);

			m_grid = createGrid();
			m_grid.init(m_mech, m_commandRank);
		}

		private TierGrid createGrid()
		{
			switch (m_type)
			{
				default:
					return new MechUpgradeGrid(m_item, m_commandRank, m_mech, this);
			}
		}

		public void update(float time)
		{
			if (m_grid != null)
			{
				m_grid.update(time);
			}
		}

		/// <summary>
		/// Shows the child of button for state c and hides the others; the shown child is returned,
		/// as it holds the state's label and fill.
		/// </summary>
		public Transform color(Transform button, EColor c)
		{
			Transform shown = null;
			foreach (EColor e in System.Enum.GetValues(typeof(EColor)))
			{
				Transform t = UnityUtils.getTransform(button.gameObject, e.ToString());
				if (t != null)
				{
					t.gameObject.SetActive(e == c);
					if (e == c)
					{
						shown = t;
					}
				}
			}
			return shown;
		}

		public void dispose()
		{
			disposeGrid();
			m_item = null;
			m_mech = null;
		}

		private void disposeGrid()
		{
			if (m_grid != null)
			{
				m_grid.deinit();
				m_grid = null;
			}
		}
	}
}
