/*
 * Walks a list of inbox messages, each a dictionary, in order of increasing "stamp". For each
 * message it checks the "id" against the player's completed transactions and routes the message to
 * the callback registered for its "type" string. When the pass is over, every id seen is handed
 * back to the player's transactions. Callers assign the callbacks they care about before calling
 * parse. Types that are not matched, and messages without a type, are skipped.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace world
{
	public class InboxSerializer
	{
		/// <summary>
		/// Unlike onMessage, this handler also receives whether the message's transaction has not
		/// yet been done.
		/// </summary>
		public delegate void onInvasion(object data, bool applicable);
		public delegate void onMessage(object data);
		
		public onInvasion OnInvasion;
		public onMessage OnMessage;
		public onMessage OnChallenge;
		public onMessage OnAssistRequest;
		public onMessage OnAssistReply;
		public onMessage OnRevengeRequest;
		public onInvasion OnRevengeReply;
		public onMessage OnAttack;
		public onMessage OnJoinRequest;
		public onMessage OnJoinReply;
		public onMessage OnShareReplay;
		public onMessage OnAllianceInvite;
		public onMessage OnAllianceApplication;
		public onMessage OnAllianceMessage;
		public onMessage OnAllianceKick;
		public onMessage OnScout;

		private object m_inboxData;
		private UserSerialization.ELocation m_location;
		
		public InboxSerializer(object inboxData, UserSerialization.ELocation location)
		{
			m_inboxData = inboxData;
			m_location = location;
		}

		public bool anyData()
		{
			if(m_inboxData != null)
			{
				// The inbox data is expected to be a List of objects.
				List<object> messages = (List<object>)m_inboxData;
				if(messages.Count > 0)
				{
					return true;
				}
			}
			return false;
		}
		
		public void parse()
		{
			if(m_inboxData != null)
			{
				Player player = Player.getPlayer(m_location);

				List<object> messages = (List<object>)m_inboxData;
				if(messages.Count>0)
				{
					// Sorts the caller's list in place, so handlers see older messages first.
					messages.Sort(sortOldestTransactionFirst);
					
					List<string> validMessageIds = new List<string>();
					
					foreach(object data in messages)
					{
						if(data is Dictionary<string, object>)
						{
							Dictionary<string, object> jsonData = data as Dictionary<string, object>;
							
							string inboxMessageId = jsonData["id"].ToString();
							// The id must parse as an int, otherwise int.Parse throws and the
							// remaining messages are not handled.
							bool isValid = !player.Transactions.isDone(int.Parse(inboxMessageId));
							// Ids are collected whether or not they are already done or have a
							// type, so each listed message counts as still present.
							validMessageIds.Add(inboxMessageId);

							if(jsonData.ContainsKey("type"))
							{
								string jsonDataType = jsonData["type"].ToString();
								// Several strings can share a handler: "atk" and "atks" both go to
								// OnAttack, and "message" and "cmes" both go to OnMessage.
								switch(jsonDataType)
								{
								case "inv":
								{
									OnInvasion(jsonData, isValid);
								}
									break;

								case "atk":
								case "atks":
								{
									if(OnAttack != null) { OnAttack(jsonData); }
									break;
								}

								case "message":
								case "cmes":
								{
									if(OnMessage != null) { OnMessage(jsonData); }
									break;
								}

								case "chl":
								{
									if(OnChallenge != null) { OnChallenge(jsonData); }
									break;
								}

								case "assist_request":
								{
									if(OnAssistRequest != null) { OnAssistRequest(jsonData); }
									break;
								}

								case "assist_reply":
								{
									if(OnAssistReply != null) { OnAssistReply(jsonData); }
									break;
								}
								
								case "revenge_request":
								{
									if(OnRevengeRequest != null) { OnRevengeRequest(jsonData); }
									break;
								}
								
								case "revenge_reply":
								{
									// Only invasions and revenge replies pass isValid on. Other
									// handlers get just the data.
									if(OnRevengeReply != null) { OnRevengeReply(jsonData, isValid); }
									break;
								}

								case "join_request":
								{
									if(OnJoinRequest != null) { OnJoinRequest(jsonData); }
									break;
								}
								
								case "join_reply":
								{
									if(OnJoinReply != null) { OnJoinReply(jsonData); }
									break;
								}

								case "replay":
								{
									if(OnShareReplay != null) { OnShareReplay(jsonData); }
									break;
								}

								case "alinv":
								{
									if(OnAllianceInvite != null) { OnAllianceInvite(jsonData); }
									break;
								}

								case "alapply":
								{
									if(OnAllianceApplication != null) { OnAllianceApplication(jsonData); }
									break;
								}
								
								case "almsg":
								{
									if(OnAllianceMessage != null) { OnAllianceMessage(jsonData); }
									break;
								}

								case "alkick":
								{
									if(OnAllianceKick != null) { OnAllianceKick(jsonData); }
									break;
								}
								case "id":
								{
									// ignore
								}
									break;
								
								case "scout":
								{
									if(OnScout != null)
									{
										OnScout(jsonData);
									}
								}
									break;								
								}
							}
						}
					}
					// clean the inbox from previous transactions
					player.Transactions.validateIds(validMessageIds);
				}
			}
		}

		private int sortOldestTransactionFirst(object itemA, object itemB)
		{
			Dictionary<string, object> dataA = (Dictionary<string, object>)itemA;
			Dictionary<string, object> dataB = (Dictionary<string, object>)itemB;
			int stampA = settings.SettingsReader.getPossibleInt(dataA, "stamp");
			int stampB = settings.SettingsReader.getPossibleInt(dataB, "stamp");
			
			// A negative result puts A first. For example, stamps 100 and 250 give -150, so the
			// older message comes first.
			return (stampA-stampB);
		}
	}
}
