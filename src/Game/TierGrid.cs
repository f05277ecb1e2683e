using System.Collections.Generic;
using settings;
using UnityEngine;
using utils;
using world;
using world.ui;

namespace Game
{
	/// <summary>
	/// The buttons of one page of the research tree, laid out in rows 1 to 5 and columns 1 to 3
	/// under the page's item. A derived grid places its handlers on them in init; deinit takes them
	/// away again.
	/// </summary>
	public abstract class TierGrid
	{
		public const int ROWS = 5;
		public const int COLUMNS = 3;

		protected Transform m_parent;
		protected int m_tier;
		protected TierPage m_page;
		protected int m_commandRank;
		protected List<Handler> m_handlers = new List<Handler>();

		public TierGrid(Transform parent, int tier, TierPage page)
		{
			m_parent = parent;
			m_tier = tier;
			m_page = page;
			m_commandRank = tier;
		}

		/// <summary>
		/// Starts from an empty page: every button hidden until a handler takes it.
		/// </summary>
		public virtual void init(Mech mech, int commandRank)
		{
			m_commandRank = commandRank;
			hideButtons();
		}

		public virtual void init(int commandRank)
		{
			m_commandRank = commandRank;
		}

		public abstract void setMech(Mech mech);

		public virtual void deinit()
		{
			disposeHandlers();
			hideButtons();
		}

		protected void disposeHandlers()
		{
			foreach (Handler handler in m_handlers)
			{
				handler.dispose();
			}
			m_handlers.Clear();
		}

		private void hideButtons()
		{
			for (int row = 1; row <= ROWS; row++)
			{
				for (int col = 1; col <= COLUMNS; col++)
				{
					Transform button = getButton(row, col);
					if (button != null)
					{
						button.gameObject.SetActive(false);
					}
				}
			}
		}

		/// <summary>
		/// The button at row and column of the page.
		/// </summary>
		protected Transform getButton(int row, int col)
		{
			return UnityUtils.getTransform(m_parent.gameObject, "Button " + row + "-" + col);
		}

		/// <summary>
		/// Timers run only while the page is on screen.
		/// </summary>
		public void update(float time)
		{
			bool active = m_parent != null && m_parent.gameObject.activeInHierarchy;
			foreach (Handler handler in m_handlers.ToArray())
			{
				handler.update(time, active);
			}
		}

		public bool has(ComponentTemplate componentTemplate, PowerTemplate powerTemplate, BalanceSettings.SlotLevel slotLevel, BalanceSettings.MechSlot mechSlot, BalanceSettings.LoadoutSlot loadoutSlot)
		{
			foreach (Handler handler in m_handlers)
			{
				if ((componentTemplate != null && handler.has(componentTemplate))
					|| (powerTemplate != null && handler.has(powerTemplate))
					|| (slotLevel != null && handler.has(slotLevel))
					|| (mechSlot != null && handler.has(mechSlot))
					|| (loadoutSlot != null && handler.has(loadoutSlot)))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The colour of a button's label for its state.
		/// </summary>
		public static Color textColor(TierPage.EColor c)
		{
			switch (c)
			{
				case TierPage.EColor.Unavailable:
					return ClientSettings.ResearchUnavailableColor;
				case TierPage.EColor.Available:
				case TierPage.EColor.Upgrading:
					return ClientSettings.ResearchAvailableColor;
				default:
					return ClientSettings.ResearchTextColor;
			}
		}

		/// <summary>
		/// What one button of the tree does. The handler sets the button's look in init and reacts
		/// to its clicks until disposed.
		/// </summary>
		public abstract class Handler
		{
			private const string ZING = "UI/Game/ButtonHighlight";

			public GameObject Button;
			public GameObject Layer;
			public GameObject Parent;
			public string Destination;

			protected TierPage m_page;
			protected bool m_disposed;
			private GameObject m_zing;

			public Handler(GameObject button, TierPage page)
			{
				Button = button;
				m_page = page;
				m_disposed = false;
				NGUIUtils.setClick(Button, onClick, true);
			}

			public virtual void init()
			{
			}

			protected abstract void clicked();

			/// <summary>
			/// Clicks wait while a completion animation plays.
			/// </summary>
			private void onClick()
			{
				if (!m_disposed && !MechUpgradeGrid.IS_ANIMATING_UPGRADE)
				{
					clicked();
				}
			}

			public virtual void dispose()
			{
				m_disposed = true;
				if (Button != null)
				{
					NGUIUtils.setClick(Button, onClick, false);
				}
				if (m_zing != null)
				{
					Object.Destroy(m_zing);
					m_zing = null;
				}
				m_page = null;
			}

			public virtual void update(float time, bool active)
			{
			}

			public virtual bool has(ComponentTemplate template)
			{
				return false;
			}

			public virtual bool has(PowerTemplate template)
			{
				return false;
			}

			public virtual bool has(BalanceSettings.SlotLevel slotLevel)
			{
				return false;
			}

			public virtual bool has(BalanceSettings.MechSlot mechSlot)
			{
				return false;
			}

			public virtual bool has(BalanceSettings.LoadoutSlot loadoutSlot)
			{
				return false;
			}

			protected void activateLabel(bool active)
			{
				UnityUtils.setActive(UnityUtils.getTransform(Button, "Label"), active);
			}

			/// <summary>
			/// The button's icon, dimmed while it is neither owned nor available.
			/// </summary>
			protected void setIcon(string sprite, bool owned, bool available)
			{
				Transform icon = UnityUtils.getTransform(Button, "Sprite Icon");
				if (icon == null)
				{
					return;
				}
				UISprite uiSprite = icon.GetComponent<UISprite>();
				uiSprite.spriteName = sprite;
				Color color = Color.white;
				if (!owned && !available)
				{
					color.a = ClientSettings.ResearchUnavailableAlpha;
				}
				uiSprite.color = color;
			}

			/// <summary>
			/// Points the player at this button.
			/// </summary>
			protected void addZing()
			{
				if (m_zing == null)
				{
					m_zing = UnityUtils.createUIObject(ZING);
					m_zing.transform.parent = Button.transform;
					m_zing.transform.localPosition = Vector3.zero;
					m_zing.transform.localScale = Vector3.one;
				}
			}
		}
	}
}
