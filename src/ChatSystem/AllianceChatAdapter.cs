using UnityEngine;

using daltezo.chat;
using world;

namespace ChatSystem
{
	/// <summary>
	/// Keeps the chat's alliance room in step with the player's alliance, and shares replays with
	/// the alliance. While it runs (Init to Dispose), joining, leaving or changing alliance moves
	/// the chat to the new alliance's room.
	/// </summary>
	public class AllianceChatAdapter
	{
		private static bool s_active;

		/// <summary>
		/// Starts following the alliance; with reconnect the chat joins the player's alliance
		/// room at once when it is not there yet.
		/// </summary>
		public static void Init(bool reconnect)
		{
			if (!s_active)
			{
				world.alliance.Alliance.onAllianceChanged += onAllianceChanged;
				world.alliance.Alliance.onAllianceIdSetToNull += onAllianceChanged;
				s_active = true;
			}

			if (reconnect)
			{
				syncAllianceRoom();
			}
		}

		public static void Dispose()
		{
			if (s_active)
			{
				world.alliance.Alliance.onAllianceChanged -= onAllianceChanged;
				world.alliance.Alliance.onAllianceIdSetToNull -= onAllianceChanged;
				s_active = false;
			}
		}

		/// <summary>
		/// Shares the replay named by metaData with the player's alliance, with the player's
		/// message. Without an alliance nothing is shared.
		/// </summary>
		public static void OnShareReplay(string metaData, string message)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			if (player == null || string.IsNullOrEmpty(player.Alliance))
			{
				Debug.Log("[AllianceChatAdapter] no alliance to share the replay with");
				return;
			}

			rpc.Alliance.share_replay(player.Alliance, metaData, message);
		}

		private static void onAllianceChanged()
		{
			syncAllianceRoom();
		}

		/// <summary>
		/// Moves the chat to the player's alliance room when it is in another one.
		/// </summary>
		private static void syncAllianceRoom()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			if (player == null)
			{
				return;
			}

			ChatController chat = ChatController.Instance;
			if (!string.Equals(chat.ChatConfig.AllianceId, player.Alliance))
			{
				chat.ChatConfig.AllianceId = player.Alliance;
				chat.Reconnect();
			}
		}
	}
}
