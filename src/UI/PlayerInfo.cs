/*
 * A plain holder of settable player properties (ids, name, alliance, message, rank and replay
 * data) with no logic.
 */
using UnityEngine;
using Engine;

namespace UI
{
	public class PlayerInfo
	{
		public PlayerInfo()
		{
		}

		public string ChatJid {get; set;}
		public int PlayerId {get; set;}
		public string PlayerName {get; set;}
		public string AllianceId {get; set;}
		public string Message {get; set;}
		public int CommandRank {get; set;}
		public object ReplayData {get; set;}
	}
}
