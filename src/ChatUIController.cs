using System.Collections.Generic;
using UnityEngine;
using ChatSystem;
using daltezo.chat;
using UI;
using utils;
using world;
using world.alliance;

/// <summary>
/// The chat of the home base's HUD, shown while no screen is open once the player has reached the
/// rank that unlocks alliances. Its panel shows the name of the player's alliance (or invites to
/// join one); tapping it opens the chat window: the lobby with its rooms (LobbyView) and the
/// alliance's message of the day, a room with its messages and a line to write in (tapping a
/// message opens its sender's card), and the block list of muted players. Create shows the panel
/// once, Close removes it.
/// </summary>
public class ChatUIController : MonoBehaviour
{
	private static ChatUIController s_instance = null;

	private GameObject m_window;
	private GameObject m_lobbyPage;
	private GameObject m_roomPage;
	private GameObject m_blockListPage;
	private LobbyView m_lobby;
	private string m_roomName;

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
		m_window = UnityUtils.getTransform(gameObject, "Window").gameObject;
		m_lobbyPage = UnityUtils.getTransform(m_window, "Lobby").gameObject;
		m_roomPage = UnityUtils.getTransform(m_window, "Room").gameObject;
		m_blockListPage = UnityUtils.getTransform(m_window, "Block List").gameObject;
		m_window.SetActive(false);

		NGUIUtils.setClick(gameObject, "Button Chat", onOpen);
		NGUIUtils.setClick(m_window, "Button Close", onClose);
		NGUIUtils.setClick(m_lobbyPage, "Button Block List", showBlockList);
		NGUIUtils.setClick(m_roomPage, "Button Back", showLobby);
		NGUIUtils.setClick(m_blockListPage, "Button Back", showLobby);
		NGUIUtils.setClick(m_roomPage, "Button Send", onSend);
		UIInput input = NGUIUtils.getWidget<UIInput>(m_roomPage, "Input");
		EventDelegate.Add(input.onSubmit, onSend);

		Alliance.onAllianceChanged += updateHeader;
		ChatController.Instance.ChatMessageManager.OnMessageInRoom += onMessage;
		ChatController.Instance.OnRoomStateDelegate += onMessage;
		ChatController.Instance.OnBuddyListDelegate += onBuddyList;
		UIDispatcher.Instance.OnPlayerCardReply += onReply;
		updateHeader();
	}

	private void OnDestroy()
	{
		Alliance.onAllianceChanged -= updateHeader;
		ChatController.Instance.ChatMessageManager.OnMessageInRoom -= onMessage;
		ChatController.Instance.OnRoomStateDelegate -= onMessage;
		ChatController.Instance.OnBuddyListDelegate -= onBuddyList;
		UIDispatcher.Instance.OnPlayerCardReply -= onReply;
		if (m_lobby != null)
		{
			m_lobby.destroy();
		}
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
		// mutes older than a day are lifted
		new BlockedBuddiesManager().CheckBlockedBuddies();
		m_window.SetActive(true);
		UnityUtils.getTransform(gameObject, "Button Chat").gameObject.SetActive(false);
		if (m_lobby == null)
		{
			m_lobby = new LobbyView(m_lobbyPage, onJoinRoom);
		}
		showLobby();
	}

	private void onClose()
	{
		m_lobby.hide();
		m_roomName = null;
		m_window.SetActive(false);
		UnityUtils.getTransform(gameObject, "Button Chat").gameObject.SetActive(true);
	}

	private void showPage(GameObject page)
	{
		m_lobbyPage.SetActive(page == m_lobbyPage);
		m_roomPage.SetActive(page == m_roomPage);
		m_blockListPage.SetActive(page == m_blockListPage);
	}

	private void showLobby()
	{
		m_roomName = null;
		showPage(m_lobbyPage);
		m_lobby.show();
		// the alliance's message of the day, which those with the right to modify the alliance edit
		GameObject messageOfTheDay = UnityUtils.getTransform(m_lobbyPage, "Table").GetChild(0).gameObject;
		messageOfTheDay.SetActive(Alliance.PlayerAlliance != null);
		if (Alliance.PlayerAlliance != null)
		{
			MessageOfTheDayView view = messageOfTheDay.GetComponent<MessageOfTheDayView>();
			if (view == null)
			{
				messageOfTheDay.AddComponent<MessageOfTheDayView>();
			}
			else
			{
				view.init();
			}
		}
	}

	private void onJoinRoom(string roomName)
	{
		m_roomName = roomName;
		ChatController.Instance.JoinRoom(roomName);
		showPage(m_roomPage);
		string loca = roomName == ChatController.Instance.GetGlobalChatroomName() ? "global" : "alliance";
		NGUIUtils.setLabel(m_roomPage, "Label Title", Localizer.lookup("ui", "chat_room_" + loca));
		updateRoom();
	}

	private void onMessage(ChatRoom room)
	{
		if (m_roomName != null && room.Name == m_roomName)
		{
			updateRoom();
		}
	}

	// a mute or its end shows or hides the player's messages
	private void onBuddyList(BuddyList buddies)
	{
		if (m_roomName != null)
		{
			updateRoom();
		}
	}

	/// <summary>
	/// Lists the room's messages, but those of muted players, one row each.
	/// </summary>
	private void updateRoom()
	{
		ChatRoom room = ChatController.Instance.GetRoom(m_roomName);
		ChatController.Instance.ChatMessageManager.markRead(m_roomName);
		NGUIUtils.setLabel(m_roomPage, "Label Subject", room.Subject);
		List<ChatMessage> shown = room.Messages.FindAll(m => !ChatController.Instance.IsMuted(m.Jid));
		GameObject[] rows = fillRows(UnityUtils.getTransform(m_roomPage, "Table"), "Message", shown.Count);
		for (int i = 0; i < shown.Count; i++)
		{
			ChatMessage message = shown[i];
			GameObject row = rows[i];
			NGUIUtils.setLabel(row, "Label Name", message.PlayerName);
			NGUIUtils.setLabel(row, "Label Text", message.Text);
			NGUIUtils.setClick(row, () => showPlayerCard(row, message));
		}
	}

	/// <summary>
	/// Makes count rows from the table's template row (the first child, kept hidden): the rows of an
	/// earlier fill go, and the new ones are named after the template with their number.
	/// </summary>
	private static GameObject[] fillRows(Transform table, string name, int count)
	{
		GameObject template = table.GetChild(0).gameObject;
		for (int i = table.childCount - 1; i > 0; i--)
		{
			DestroyImmediate(table.GetChild(i).gameObject);
		}
		template.SetActive(true);
		GameObject[] rows = new GameObject[count];
		for (int i = 0; i < count; i++)
		{
			rows[i] = UnityUtils.copy(template);
			rows[i].name = name + " " + (i + 1);
		}
		template.SetActive(false);
		table.GetComponent<UITable>().repositionNow = true;
		return rows;
	}

	private void showPlayerCard(GameObject row, ChatMessage message)
	{
		Player player = Player.getPlayer(UserSerialization.ELocation.Home);
		PlayerInfo info = new PlayerInfo
		{
			ChatJid = message.Jid,
			PlayerId = message.PlayerId,
			PlayerName = message.PlayerName,
			Message = message.Text,
			AllianceId = m_roomName == ChatController.Instance.GetAllianceChatroomName() ? player.Alliance : null
		};
		PlayerCardController.Create(row, info, PlayerCardController.AnchorPosition.Right, PlayerCardController.ArrowPosition.Left);
	}

	// the card's reply: the line to write in starts with the player's name
	private void onReply(object playerInfo)
	{
		if (m_roomName != null)
		{
			NGUIUtils.getWidget<UIInput>(m_roomPage, "Input").value = "@" + ((PlayerInfo)playerInfo).PlayerName + " ";
		}
	}

	private void onSend()
	{
		UIInput input = NGUIUtils.getWidget<UIInput>(m_roomPage, "Input");
		if (m_roomName != null && ChatController.Instance.SendMessage(m_roomName, input.value))
		{
			input.value = "";
		}
	}

	/// <summary>
	/// The muted players, each with the button that lifts its mute.
	/// </summary>
	private void showBlockList()
	{
		showPage(m_blockListPage);
		NGUIUtils.setLabel(m_blockListPage, "Label Header", Localizer.lookup("ui", "chat_blocklist"));
		List<BuddyEntry> blocked = new List<BuddyEntry>();
		foreach (BuddyEntry buddy in ChatController.Instance.GetBuddyManager().GetBuddyList())
		{
			if (buddy.Blocked)
			{
				blocked.Add(buddy);
			}
		}
		NGUIUtils.setLabel(m_blockListPage, "Label Empty", blocked.Count == 0 ? Localizer.lookup("ui", "chat_blocklist_empty") : "");
		GameObject[] rows = fillRows(UnityUtils.getTransform(m_blockListPage, "Table"), "Buddy", blocked.Count);
		for (int i = 0; i < blocked.Count; i++)
		{
			BuddyEntry buddy = blocked[i];
			NGUIUtils.setLabel(rows[i], "Label Name", buddy.Name ?? buddy.Jid);
			NGUIUtils.setLabel(UnityUtils.getTransform(rows[i], "Button Unblock").gameObject, "Label", Localizer.lookup("ui", "chat_unmute"));
			NGUIUtils.setClick(rows[i], "Button Unblock", () => unblock(buddy));
		}
	}

	private void unblock(BuddyEntry buddy)
	{
		ChatController.Instance.UnmuteChatParticipant(buddy.Jid, buddy.Name);
		new BlockedBuddiesManager().Remove(buddy.Jid);
		showBlockList();
	}
}
