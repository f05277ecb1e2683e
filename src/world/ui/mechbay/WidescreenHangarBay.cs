/*
 * Hangar bay that buys a slot when the widescreen buy event fires, hides the context menu while it
 * is active, and switches straight to the given bay on close.
 */
using UnityEngine;

using utils;

namespace world.ui.mechbay
{
	public class WidescreenHangarBay : HangarBay
	{
		public WidescreenHangarBay(MechBayController controller) : base(controller)
		{
		}

		protected override void init(MechBayController controller)
		{
			UI.UIDispatcher.Instance.OnWidescreenBuyHangarSlot += onWidescreenBuyHangarSlot;
			m_mechBay.showContextMenu(false);
		}

		public override void dispose(Bay bay)
		{
			UI.UIDispatcher.Instance.OnWidescreenBuyHangarSlot -= onWidescreenBuyHangarSlot;

			// The menu comes back only when moving to a real bay, not to null or an EmptyBay.
			if (bay != null && bay as EmptyBay == null)
			{
				m_mechBay.showContextMenu(true);
			}

			base.dispose(bay);
		}

		private void onWidescreenBuyHangarSlot(object data)
		{
			onBuy();
		}

		protected override void close(Bay bay)
		{
			setCurrentBay(bay);
		}
	}
}
