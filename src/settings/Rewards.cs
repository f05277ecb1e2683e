using System.Collections.Generic;

namespace settings {
	public class Rewards : SettingsReader {

		/// <summary>
		/// One reward definition built from a single entry of the "rewards" table; Request and
		/// Reply hold whatever getPossibleResources returns for that key.
		/// </summary>
		public class Reward {
			public int[] Request;
			public int[] Reply;
			public int Rank;
		}

		/// <summary>
		/// The assist loss.
		/// </summary>
		public static string AssistLoss = "AssistLoss";
		/// <summary>
		/// The assist win.
		/// </summary>
		public static string AssistWin = "AssistWin";
		/// <summary>
		/// The revenge loss.
		/// </summary>
		public static string RevengeLoss = "RevengeLoss";
		/// <summary>
		/// The revenge win.
		/// </summary>
		public static string RevengeWin = "RevengeWin";
		/// <summary>
		/// The threat win.
		/// </summary>
		public static string ThreatWin = "ThreatWin";

		/// <summary>
		/// The templates.
		/// </summary>
		public static Dictionary<string, Reward> Templates = new Dictionary<string, Reward> ();

		/// <summary>
		/// The mech bay attack bonus.
		/// </summary>
		public static Dictionary<string, object> MechBayAttackBonus;
		/// <summary>
		/// The credits dock attack bonus.
		/// </summary>
		public static Dictionary<string, object> CreditsDockAttackBonus;

		/// <summary>
		/// Init the specified data.
		/// </summary>
		/// <param name="data">Data.</param>
		public static void Init(Dictionary<string, object> data) {
			// Without a "rewards" key nothing changes, and the bonus tables stay null if never
			// loaded.
			if (data.ContainsKey ("rewards")) {
				var rewards = (Dictionary<string, object>)data ["rewards"];
				foreach (var item in rewards) {
					var idata = (Dictionary<string, object>)item.Value;
					var reward = new Reward ();
					reward.Rank = getPossibleInt (idata, "Rank");
					reward.Request = getPossibleResources (idata, "Request");
					reward.Reply = getPossibleResources (idata, "Reply");
					// Indexer assignment, so a repeated Init overwrites an existing name instead
					// of throwing; earlier entries not in the new data stay in Templates.
					Templates [item.Key] = reward;
				}
				// The bonus tables are read from the same "rewards" map, so the loop above also
				// casts them and stores them as Reward templates under their own names.
				if (rewards.ContainsKey ("MechBayAttackBonus")) {
					MechBayAttackBonus = (Dictionary<string, object>)rewards ["MechBayAttackBonus"];
				}
				
				if (rewards.ContainsKey ("CreditsDockAttackBonus")) {
					CreditsDockAttackBonus = (Dictionary<string, object>)rewards ["CreditsDockAttackBonus"];
				}

			}
		}

	}
}
