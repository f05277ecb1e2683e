using System;
using System.Collections.Generic;
using UnityEngine;
using UI;
using utils;
using world;
using world.alliance;

/// <summary>
/// The inbox screen: the messages of the player's inbox (those SocialNotifs holds), newest first,
/// one row each with its header, its text and how long ago it came. Opening it hides the inbox
/// menu's badge; closing it shows the badge again and calls the handler given to Create.
/// </summary>
public class InboxController : MonoBehaviour
{
	private SocialNotifs m_notifs;
	private Action m_onClosed;
	private GameObject m_blurredBackground;
	private bool m_closed = false;

	public static void Create(SocialNotifs notifs, Action onClosed)
	{
		GameObject obj = NGUIUtils.Create("UI/Game/Inbox", NGUIUtils.ANCHOR_WINDOWS);
		InboxController controller = obj.AddComponent<InboxController>();
		controller.m_notifs = notifs;
		controller.m_onClosed = onClosed;
		NGUIUtils.setTarget(obj, obj);
	}

	private void Start()
	{
		m_blurredBackground = BlurredBackBufferDeferred.Create(null, Camera.main);
		BlurredBackBufferDeferred blur = m_blurredBackground.GetComponent<BlurredBackBufferDeferred>();
		blur.ExcludeFromBlur(gameObject);
		blur.Parent = transform;
		blur.Depth = 0;

		NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("ui", "inbox_header"));
		NGUIUtils.setClick(gameObject, "Button Close", close);
		m_notifs.toggle();
		fill();
	}

	private void fill()
	{
		List<Dictionary<string, object>> messages = new List<Dictionary<string, object>>();
		List<object> data = m_notifs.InboxData as List<object>;
		if (data != null)
		{
			foreach (object entry in data)
			{
				Dictionary<string, object> message = entry as Dictionary<string, object>;
				if (message != null)
				{
					messages.Add(message);
				}
			}
		}
		messages.Sort((a, b) => stamp(b).CompareTo(stamp(a)));

		Transform grid = UnityUtils.getTransform(gameObject, "Grid");
		GameObject rowTemplate = UnityUtils.getTransform(grid.gameObject, "Row").gameObject;
		rowTemplate.SetActive(false);

		UnityUtils.getTransform(gameObject, "Label Empty").gameObject.SetActive(false);
		if (messages.Count == 0)
		{
			showEmpty();
			return;
		}
		long now = TimeUtils.getServerTime();
		int index = 0;
		foreach (Dictionary<string, object> message in messages)
		{
			GameObject row = NGUITools.AddChild(grid.gameObject, rowTemplate);
			row.name = index.ToString("D3");
			row.SetActive(true);
			string type = message.ContainsKey("type") ? message["type"].ToString() : string.Empty;
			string sender = settings.SettingsReader.getPossibleString(message, "sender");
			string header = Alliance.getMessageHeader(message) ?? Localizer.lookup("ui", "inbox_" + type);
			string body = Alliance.getMessageBody(message, sender) ?? settings.SettingsReader.getPossibleString(message, "message");
			NGUIUtils.setLabel(row, "Label Header", header);
			NGUIUtils.setLabel(row, "Label Desc", body ?? string.Empty);
			if (message.ContainsKey("stamp"))
			{
				NGUIUtils.setLabel(row, "Label Time", TimeUtils.format(now - stamp(message)));
			}
			world.ui.InboxItemHandler handler = createHandler(type, message, row);
			if (handler != null)
			{
				handler.updateData(row.transform);
			}
			else
			{
				// The plain row: its header, the sender and the time, no rung.
				NGUIUtils.setLabel(row, "Label Desc", body ?? settings.SettingsReader.getPossibleString(message, "from_user_name") ?? string.Empty);
				foreach (string rung in new string[] { "RungLog", "RungMessage", "RungReward", "RungAlliance" })
				{
					UnityUtils.getTransform(row, rung).gameObject.SetActive(false);
				}
			}
			++index;
		}
		UIGrid uiGrid = grid.GetComponent<UIGrid>();
		if (uiGrid != null)
		{
			uiGrid.Reposition();
		}
	}

	private void showEmpty()
	{
		UnityUtils.getTransform(gameObject, "Label Empty").gameObject.SetActive(true);
		NGUIUtils.setLabel(gameObject, "Label Empty", Localizer.lookup("ui", "inbox_empty"));
	}

	/// <summary>
	/// A deleted message's row goes; once no row is left, the log says it is empty.
	/// </summary>
	private void onRowDeleted(GameObject row)
	{
		Destroy(row);
		foreach (Transform child in row.transform.parent)
		{
			if (child.gameObject != row && child.gameObject.activeSelf)
			{
				return;
			}
		}
		showEmpty();
	}

	/// <summary>
	/// The row's handler by the message's type: an invasion (its replay and the attacker's card),
	/// a player's message or an alliance's (delete), a challenge (the challenger's card), a replay
	/// shared by a member of the alliance (watch it), the player's own attack (the target and the
	/// result); other types keep the plain row.
	/// </summary>
	private world.ui.InboxItemHandler createHandler(string type, Dictionary<string, object> message, GameObject row)
	{
		switch (type)
		{
		case UserSerialization.TRANSACTION_INVASION:
			return new world.ui.InvasionInboxItemHandler(message);
		case UserSerialization.TRANSACTION_MESSAGE:
		case UserSerialization.TRANSACTION_CLIENT_MESSAGE:
		case UserSerialization.TRANSACTION_ALLIANCE_INVITE:
		case UserSerialization.TRANSACTION_ALLIANCE_APPLY:
		case UserSerialization.TRANSACTION_ALLIANCE_KICK:
		case UserSerialization.TRANSACTION_ALLIANCE_MESSAGE:
			world.ui.MessageInboxItemHandler handler = new world.ui.MessageInboxItemHandler(message, m_notifs);
			handler.OnMessageDeleted = delegate { onRowDeleted(row); };
			// Shown is read: SocialNotifs counts it no more.
			Player.getPlayer(UserSerialization.ELocation.Home).Transactions.done(handler.TransactionId);
			return handler;
		case UserSerialization.TRANSACTION_CHALLENGE:
			return new ChallengeItemHandler(message);
		case UserSerialization.TRANSACTION_REPLAY:
			return new SharedReplayItemHandler(message);
		case UserSerialization.TRANSACTION_ATTACK:
			return new AttackItemHandler(message);
		}
		return null;
	}

	/// <summary>
	/// A challenge: the challenger ("i", "n", "cr" of its data) on the log's rung, whose tap
	/// opens the challenger's card.
	/// </summary>
	private class ChallengeItemHandler : world.ui.PlayerCardInboxItemHandler
	{
		public ChallengeItemHandler(object messageData) : base(messageData, world.ui.InboxTopic.Attack)
		{
		}

		public override void updateData(Transform container)
		{
			base.updateData(container);
			showChildsByTopic(world.ui.InboxTopic.Attack);
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label PlayerName", m_playerName);
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label Level", m_commandRank.ToString());
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label RewardName", m_ago);
			m_button01.gameObject.SetActive(false);
			m_button02.gameObject.SetActive(false);
			m_button03.gameObject.SetActive(false);
			NGUIUtils.setClick(m_activeTransform.gameObject, "Button04", onPlayerShowPlayerCard);
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Button04", Localizer.lookup("ui", "inbox_playerCard"));
			setAlliance(m_allianceName, null);
		}
	}

	/// <summary>
	/// A replay that a member of the alliance shared, on the log's rung as a challenge's row shows its
	/// challenger ("i", "n", "cr" of its data, the member), whose Button04 plays it (its "metadata",
	/// the replay's code).
	/// </summary>
	private class SharedReplayItemHandler : ChallengeItemHandler
	{
		private string m_metadata;

		public SharedReplayItemHandler(object messageData) : base(messageData)
		{
			m_metadata = ((Dictionary<string, object>)messageData)["metadata"].ToString();
		}

		public override void updateData(Transform container)
		{
			base.updateData(container);
			NGUIUtils.setClick(m_activeTransform.gameObject, "Button04", onReplay);
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Button04", Localizer.lookup("ui", "inbox_replay"));
		}

		private void onReplay()
		{
			// The world is left before the replay starts, as an invasion's replay leaves it.
			WorldDispatcher.leavingWorld();
			combat.replay.Replay.play(m_metadata, -1, "ally");
		}
	}

	/// <summary>
	/// The player's own attack, on the log's rung as a challenge's row shows its challenger: the
	/// target ("i", "n", "cr" of its data) and the fight's result, won or lost ("w"), with the loot
	/// taken ("lr").
	/// </summary>
	private class AttackItemHandler : ChallengeItemHandler
	{
		private bool m_win;
		private List<object> m_loot;

		public AttackItemHandler(object messageData) : base(messageData)
		{
			Dictionary<string, object> data = (Dictionary<string, object>)((Dictionary<string, object>)messageData)["data"];
			m_win = settings.SettingsReader.getPossibleBool(data, "w");
			m_loot = (List<object>)data["lr"];
		}

		public override void updateData(Transform container)
		{
			base.updateData(container);
			setWinLoss(m_win);
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label Phazon", "+" + TextUtils.getResourceString(Player.RESOURCE_PHAZON, Convert.ToInt32(m_loot[Player.RESOURCE_PHAZON])));
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label Credits", "+" + TextUtils.getResourceString(Player.RESOURCE_CREDITS, Convert.ToInt32(m_loot[Player.RESOURCE_CREDITS])));
		}

		// The attacker's side of the fight: a victory or a defeat.
		protected override void setWinLoss(bool win)
		{
			base.setWinLoss(win);
			NGUIUtils.setLabel(UnityUtils.getTransform(m_activeTransform.gameObject, "You Won").gameObject, "Label", Localizer.lookup("ui", "combatCompleteVictory"));
			NGUIUtils.setLabel(UnityUtils.getTransform(m_activeTransform.gameObject, "You Lost").gameObject, "Label", Localizer.lookup("ui", "combatCompleteDefeat"));
		}
	}

	private static long stamp(Dictionary<string, object> message)
	{
		return message.ContainsKey("stamp") ? Convert.ToInt64(message["stamp"]) : 0;
	}

	private void close()
	{
		if (m_closed)
		{
			return;
		}
		m_closed = true;
		m_notifs.toggle();
		// The messages read are kept with the player's transactions on the server, as the home base's load sends them.
		Player player = Player.getPlayer(UserSerialization.ELocation.Home);
		if (player.Transactions.dirty())
		{
			rpc.User.update_from_inbox(null, TimeUtils.getServerTime(), player.resources(), player.Tier.Points, player.TutorialData.save(), player.Rating);
		}
		BlurredBackBufferDeferred.Dispose(m_blurredBackground);
		m_blurredBackground = null;
		Destroy(gameObject);
		if (m_onClosed != null)
		{
			m_onClosed();
		}
	}
}
