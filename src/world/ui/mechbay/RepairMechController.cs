using UnityEngine;
using UI;

namespace world.ui.mechbay
{
	/// <summary>
	/// The repair screen of one mech: its slots offer the plasma repairs and the repair drones. A
	/// repair bought starts the mech's repair on the widescreen bay and closes the screen.
	/// </summary>
	public class RepairMechController : MonoBehaviour
	{
		/// <summary>The mech the screen repairs.</summary>
		public string MechId;

		public GameObject getScreen()
		{
			return gameObject;
		}

		public void close()
		{
			GameObject.Destroy(gameObject);
		}

		/// <summary>
		/// A drone now repairs the mech: the bay shows its repair start and the screen closes.
		/// </summary>
		public void dronePurchased()
		{
			Mech mech = Player.getPlayer(UserSerialization.ELocation.Home).MechData.getMech(MechId);
			if (UIDispatcher.Instance.OnWidescreenStartMechRepair != null)
			{
				UIDispatcher.Instance.OnWidescreenStartMechRepair(mech);
			}
			close();
		}
	}
}
