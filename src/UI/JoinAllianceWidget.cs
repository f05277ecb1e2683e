using UnityEngine;
using utils;

namespace UI
{
	/// <summary>
	/// The lobby's row for a player without an alliance: it asks the player to join one, and its
	/// button opens the alliance screens.
	/// </summary>
	public class JoinAllianceWidget : MonoBehaviour
	{
		void Start()
		{
			NGUIUtils.setLabel(gameObject, "Label Message", Localizer.lookup("ui", "chat_join_alliance"));
			NGUIUtils.setClick(gameObject, "Button Join", onJoin);
		}

		void onJoin()
		{
			UIDispatcher.displayAlliance(null);
		}
	}
}
