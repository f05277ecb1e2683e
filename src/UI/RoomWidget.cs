using UnityEngine;
using utils;
using daltezo.chat;

namespace UI
{
	/// <summary>
	/// One chat room's row in the lobby: the room's localized name, its alliance insignia, the
	/// count of its unread messages, and the button that enters it (enabled while the chat service
	/// is connected and the room is known). Entering reads its messages.
	/// </summary>
	public class RoomWidget : MonoBehaviour
	{
		public string RoomName;
		public LobbyView.JoinRoom JoinRoomDelegate;

		private string m_roomNameLoca;

		public string RoomNameLoca
		{
			get { return m_roomNameLoca; }
			set
			{
				m_roomNameLoca = value;
				NGUIUtils.setLabel(gameObject, "Label Name", Localizer.lookup("ui", "chat_room_" + value));
			}
		}

		void Start()
		{
			NGUIUtils.setClick(gameObject, "Button Enter", onEnter);
		}

		void onEnter()
		{
			if (JoinRoomDelegate != null && !string.IsNullOrEmpty(RoomName))
			{
				ChatController.Instance.ChatMessageManager.markRead(RoomName);
				updateBadge();
				JoinRoomDelegate(RoomName);
			}
		}

		public void setInsignia(string insignia)
		{
			Transform sprite = UnityUtils.getTransform(gameObject, "Sprite Insignia");
			AllianceBadge.CreateOnSprite(sprite.gameObject, insignia, true);
		}

		public void updateButtonState()
		{
			bool connected = ChatController.Instance.ServiceState == EServiceState.CONNECTED;
			NGUIUtils.getWidget<UIButton>(gameObject, "Button Enter").isEnabled = connected && !string.IsNullOrEmpty(RoomName);
		}

		public void updateBadge()
		{
			int unread = ChatController.Instance.ChatMessageManager.getUnreadCount(RoomName);
			NGUIUtils.SetBadge(gameObject, "Badge", NGUIUtils.getBadgeText(unread));
		}
	}
}
