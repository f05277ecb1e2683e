/*
 * Drives the chat lobby panel: the constructor binds four fixed rows of a child table, and show
 * fills the global row, displays either the alliance row or the join-alliance row depending on
 * whether the player has an alliance, and subscribes to chat controller events. Those events, and
 * show itself, funnel into updateEnterChatroomButtons, which refreshes room names, button states
 * and badges of the two room rows. hide and destroy unsubscribe, and destroy also drops the parent
 * and the widget list.
 */
using System.Collections.Generic;
using UnityEngine;
using utils;
using world.alliance;
using daltezo.chat;

namespace UI
{
	public class LobbyView
	{
		public delegate void JoinRoom(string roomId);
		
		GameObject m_parent;
		List<RoomWidget> roomWidgets;
		JoinRoom m_joinRoomDelegate;

		Transform m_globalChatWidget;
		Transform m_allianceChatWidget;
		Transform m_joinAllianceWidget;
		Transform m_hintOfTheDayWidget;
		
		public LobbyView( GameObject parent, JoinRoom onJoinRoomDelegate )
		{
			m_parent = parent;
			roomWidgets = new List<RoomWidget>();
			
			NGUIUtils.setLabel(parent, "Label Header", Localizer.lookup("ui", "chat_select_room_to_participate"));
			
			Transform table = UnityUtils.getTransform(parent, "Table");
			
			// Rows are taken by child index, so the table's children must stay in this order;
			// child 0 is not used here.
			m_globalChatWidget = table.GetChild(1);
			m_allianceChatWidget = table.GetChild(2);
			m_joinAllianceWidget = table.GetChild(3);
			m_hintOfTheDayWidget = table.GetChild(4);
			
			// Only the two chat rows are collected; the join-alliance row is outside this list and
			// gets no button or badge refresh.
			roomWidgets.Add( m_globalChatWidget.gameObject.AddComponent<RoomWidget>() );
			roomWidgets.Add( m_allianceChatWidget.gameObject.AddComponent<RoomWidget>() );

			m_joinAllianceWidget.gameObject.AddComponent<JoinAllianceWidget>();

			m_joinRoomDelegate = onJoinRoomDelegate;
		}
		
		public void show()
		{
			RoomWidget globalWidget = m_globalChatWidget.gameObject.GetComponent<RoomWidget>();
			globalWidget.RoomNameLoca = "global";
			globalWidget.JoinRoomDelegate = m_joinRoomDelegate;
			
			Alliance playerAlliance = Alliance.PlayerAlliance;;
			if( playerAlliance != null )
			{
				m_allianceChatWidget.gameObject.SetActive(true);
				
				RoomWidget allianceWidget = m_allianceChatWidget.gameObject.GetComponent<RoomWidget>();
				allianceWidget.RoomName = ChatController.Instance.GetAllianceChatroomName();
				allianceWidget.RoomNameLoca = "alliance";
				allianceWidget.JoinRoomDelegate = m_joinRoomDelegate;
				allianceWidget.setInsignia(playerAlliance.Info.Insignia);
				
				m_joinAllianceWidget.gameObject.SetActive(false);
			}
			else
			{
				m_allianceChatWidget.gameObject.SetActive(false);
				m_joinAllianceWidget.gameObject.SetActive(true);
			}
			
			Transform table = UnityUtils.getTransform(m_parent, "Table");
			UITable uiTable = table.GetComponent<UITable>();
			// Rows were just activated or deactivated, so the table is asked to lay out again to
			// close or reopen the gap.
			uiTable.repositionNow = true;
			
			// Unsubscribing first keeps handlers from being added twice when show runs again
			// without hide in between.
			removeListeners();
			ChatController.Instance.OnRoomStateDelegate += onRoomState;
			ChatController.Instance.OnServiceStateDelegate += onServiceState;
			ChatController.Instance.ChatMessageManager.OnMessageInRoom += onMessage;
			
			updateEnterChatroomButtons();
			updateHintOfTheDay();
		}
		
		public void hide()
		{
			removeListeners();
		}
		
		void removeListeners()
		{
			// Skipped while the application is quitting and when the controller has no room-state
			// handlers registered.
			if( !Engine.ProcessManager.ApplicationQuitting && ChatController.Instance.OnRoomStateDelegate != null )
			{
				ChatController.Instance.OnRoomStateDelegate -= onRoomState;
				ChatController.Instance.OnServiceStateDelegate -= onServiceState;
				ChatController.Instance.ChatMessageManager.OnMessageInRoom -= onMessage;
			}
		}
		
		public void updateEnterChatroomButtons()
		{
			RoomWidget globalWidget = m_globalChatWidget.gameObject.GetComponent<RoomWidget>();
			globalWidget.RoomName = ChatController.Instance.GetGlobalChatroomName();
			
			Alliance playerAlliance = Alliance.PlayerAlliance;
			if( playerAlliance != null )
			{
				RoomWidget allianceWidget = m_allianceChatWidget.gameObject.GetComponent<RoomWidget>();
				allianceWidget.RoomName = ChatController.Instance.GetAllianceChatroomName();
			}
			
			foreach( RoomWidget widget in roomWidgets )
			{
				widget.updateButtonState();
				widget.updateBadge();
			}
		}
		
		void updateHintOfTheDay()
		{
			string key = getHintOfTheDayKey();
			// An empty or missing key hides the hint row instead of showing an empty label.
			bool enabled = !string.IsNullOrEmpty(key);
            
            m_hintOfTheDayWidget.gameObject.SetActive(enabled);
            if(enabled)
            {
                NGUIUtils.setLabel(m_hintOfTheDayWidget.gameObject, "Label Message", Localizer.lookup("ui", key));

            }
		}
		
		string getHintOfTheDayKey()
		{
			string keys = settings.ClientSettings.HintOfTheDayKey;
			
			if(string.IsNullOrEmpty(keys))
				return null;
			
			string[] lokaKeyArray = keys.Split(';');
			
			if( lokaKeyArray.Length > 0 )
			{
				// Seeding Unity's shared random generator from server time makes the pick depend
				// only on that value; keys "a;b;c" give an index in 0..2, since Range's upper
				// bound is exclusive.
				UnityEngine.Random.seed = (int) TimeUtils.getServerTime();
				int randomIndex = UnityEngine.Random.Range(0, lokaKeyArray.Length);
				return lokaKeyArray[randomIndex];
			}
			
			return null;
		}
		
		// ChatController delegates
		
		void onRoomState( daltezo.chat.ChatRoom chatRoom )
		{
			updateEnterChatroomButtons();
		}
		
		void onServiceState( EServiceState state )
		{
			updateEnterChatroomButtons();
		}
		
		void onMessage( daltezo.chat.ChatRoom chatRoom )
		{
			// Messages arriving while the lobby panel is inactive or destroyed do not trigger a
			// refresh; room and service changes always do.
			if( m_parent != null && m_parent.activeSelf )
				updateEnterChatroomButtons();
		}
		
		public void toggleActive(bool isVisible)
		{
			if( m_parent != null )
				m_parent.SetActive(isVisible);
		}
		
		public void destroy()
		{
			m_parent = null;
			roomWidgets.Clear();
			roomWidgets = null;
			removeListeners();
		}
	}
}
