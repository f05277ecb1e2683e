using Engine;
using UnityEngine;
using utils;

namespace world.ui.mechbay
{
	/// <summary>
	/// The sell button of a hangar card, added once every hangar slot is owned and filled, so a
	/// mech can make room for another. Selling asks first, then removes the mech and rebuilds the
	/// grid.
	/// </summary>
	public class RigSellHandler : MonoBehaviour
	{
		public string MechId;

		private void Start()
		{
			Transform button = UnityUtils.getTransform(gameObject, "Button Sell");
			if (button != null)
			{
				button.gameObject.SetActive(true);
				NGUIUtils.setClick(button.gameObject, onSellClicked, true);
			}
		}

		private void onSellClicked()
		{
			PopupLayer popup = new PopupLayer(Localizer.lookup("notices", "mechbay_sellRigQuery"), PopupLayer.EType.YesNo, onSellQuery, null);
			popup.Header = Localizer.lookup("notices", "mechbay_sellRigQueryHeader");
			popup.Icon = "ic_Alert";
			popup.Target = MechBayController.Instance.gameObject;
			popup.AdditionalCameras.AddRange(MechBayController.Instance.additionalCameras());
			popup.AdditionalCameras.Add(NGUIUtils.UiCam);
			LayerManager.Current.addLayer(popup);
		}

		private void onSellQuery(PopupLayer.EResult result, object data)
		{
			if (result == PopupLayer.EResult.Yes)
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				if (player.removeMech(MechId))
				{
					rpc.Mechs.sell(MechId, player.resources());
					StatsManager.shop("mech_bay", "sell", MechId);
					if (MechBayController.Instance != null)
					{
						MechBayController.Instance.MechGrid.addMissingMechs();
					}
				}
			}
		}
	}
}
