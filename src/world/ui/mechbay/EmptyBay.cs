using utils;

namespace world.ui.mechbay
{
	/// <summary>
	/// The bay while an empty hangar slot is centred: its panel offers the market to fill the slot,
	/// in place of the mech's context menu. Centring a mech or the hangar to buy switches to their
	/// bays.
	/// </summary>
	public class EmptyBay : WorldBay
	{
		public EmptyBay(MechBayController controller) : base(controller)
		{
			NGUIUtils.setClick(m_screen, "Button Market", onMarket);
			m_mechBay.showContextMenu(false);
		}

		protected override string ScreenName
		{
			get { return "Empty"; }
		}

		public override void dispose(Bay bay)
		{
			NGUIUtils.setClick(m_screen, "Button Market", onMarket, false);
			m_screen.SetActive(false);
			if (HangarBay.ShowsContextMenu(bay))
			{
				m_mechBay.showContextMenu(true);
			}
			base.dispose(bay);
		}

		public override void slotUpdated()
		{
			base.slotUpdated();
			GridSlot gridSlot = m_mechBay.MechGrid.currentSlot();
			if (gridSlot is MechGridSlot)
			{
				setCurrentBay(new MainBay(m_mechBay));
			}
			else if (gridSlot is HangarSlot)
			{
				setCurrentBay(HangarBay.Create(m_mechBay));
			}
		}

		/// <summary>
		/// The main bay would come straight back here, so back leaves the mech bay.
		/// </summary>
		protected override void back()
		{
			m_mechBay.close();
		}

		private void onMarket()
		{
			setCurrentBay(MarketBay.Create(m_mechBay));
		}
	}
}
