using UnityEngine;
using UI;
using utils;
using world;
using world.alliance;

/// <summary>
/// The chat panel of the home base's HUD, shown while no screen is open once the player has
/// reached the rank that unlocks alliances. It shows the name of the player's alliance (or
/// invites to join one); tapping it opens the alliance screen, where the chat is. Create shows
/// the panel once, Close removes it.
/// </summary>
public class ChatUIController : MonoBehaviour
{
	private static ChatUIController s_instance = null;

	public static void Create()
	{
		if (s_instance != null || NGUIUtils.HUD == null)
		{
			return;
		}
		GameObject obj = NGUIUtils.Create("UI/Game/ChatPanel", NGUIUtils.ANCHOR_DYNAMIC);
		s_instance = obj.AddComponent<ChatUIController>();
	}

	public static void Close()
	{
		if (s_instance != null)
		{
			Destroy(s_instance.gameObject);
			s_instance = null;
		}
	}

	private void Start()
	{
		NGUIUtils.setClick(gameObject, "Button Chat", onOpen);
		Alliance.onAllianceChanged += updateHeader;
		updateHeader();
	}

	private void OnDestroy()
	{
		Alliance.onAllianceChanged -= updateHeader;
		if (s_instance == this)
		{
			s_instance = null;
		}
	}

	private void updateHeader()
	{
		Alliance alliance = Alliance.PlayerAlliance;
		string header = alliance != null ? alliance.Info.Name : Localizer.lookup("ui", "chat_joinAlliance");
		NGUIUtils.setLabel(gameObject, "Label Header", header);
	}

	private void onOpen()
	{
		Player player = Player.getPlayer(UserSerialization.ELocation.Home);
		UIDispatcher.displayAlliance(string.IsNullOrEmpty(player.Alliance) ? null : player.Alliance);
	}
}
