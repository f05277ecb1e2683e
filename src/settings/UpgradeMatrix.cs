using System.Collections.Generic;

namespace settings
{
	/// <summary>
	/// The upgrade chains of the templates: each template id leads back to the root of its chain.
	/// The config's "upgrades" section gives each chain as a list of template ids, from the root
	/// (level 1) to the final upgrade; an enemy template leads back to its base (setRoot).
	/// </summary>
	public class UpgradeMatrix
	{
		private static Dictionary<string, string> m_roots = new Dictionary<string, string>();
		// The chain of each root, in level order.
		private static Dictionary<string, List<string>> m_chains = new Dictionary<string, List<string>>();

		/// <summary>
		/// A template that is no upgrade of another is its own root.
		/// </summary>
		public static string getRoot(string id)
		{
			string root;
			if (id != null && m_roots.TryGetValue(id, out root)) {
				return root;
			}
			return id;
		}

		/// <summary>
		/// Forgets the chains of an earlier config, before the templates are read.
		/// </summary>
		public static void PreInit()
		{
			m_roots.Clear();
			m_chains.Clear();
		}

		/// <summary>
		/// Reads the chains once the templates are read: "upgrades": { "root": ["root", "level2", ...] }.
		/// </summary>
		public static void Init(Dictionary<string, object> config)
		{
			if (!config.ContainsKey("upgrades")) {
				Logger.Crash("config does not contain upgrades data");
				return;
			}
			Dictionary<string, object> upgrades = (Dictionary<string, object>)config["upgrades"];
			foreach (KeyValuePair<string, object> pair in upgrades) {
				List<string> chain = new List<string>();
				chain.Add(pair.Key);
				foreach (object id in (List<object>)pair.Value) {
					string step = id.ToString();
					if (step != pair.Key) {
						chain.Add(step);
					}
				}
				m_chains[pair.Key] = chain;
				foreach (string step in chain) {
					setRoot(step, pair.Key);
				}
			}
		}

		/// <summary>
		/// Makes root the root of id (an enemy's base).
		/// </summary>
		public static void setRoot(string id, string root)
		{
			if (id != root) {
				m_roots[id] = root;
			}
		}

		/// <summary>
		/// The chain that id stands in; a template outside every chain is a chain of its own.
		/// </summary>
		private static List<string> getChain(string id)
		{
			List<string> chain;
			if (id != null && m_chains.TryGetValue(getRoot(id), out chain) && chain.Contains(id)) {
				return chain;
			}
			return new List<string> { id };
		}

		/// <summary>
		/// The level of the template in its chain: the root is level 1.
		/// </summary>
		public static int getLevel(string id)
		{
			return getChain(id).IndexOf(id) + 1;
		}

		/// <summary>
		/// The upgrade that follows id; the final upgrade is followed by itself.
		/// </summary>
		public static string getNext(string id)
		{
			List<string> chain = getChain(id);
			int index = chain.IndexOf(id);
			return index + 1 < chain.Count ? chain[index + 1] : id;
		}

		/// <summary>
		/// The template that id is upgraded from; the root is its own parent.
		/// </summary>
		public static string getParent(string id)
		{
			List<string> chain = getChain(id);
			int index = chain.IndexOf(id);
			return index > 0 ? chain[index - 1] : id;
		}

		/// <summary>
		/// The last upgrade of id's chain.
		/// </summary>
		public static string getFinal(string id)
		{
			List<string> chain = getChain(id);
			return chain[chain.Count - 1];
		}

		/// <summary>
		/// The highest level of the template's chain that a player of commandRank can reach while
		/// the command ship is at most maxCommandShipLevel: each step needs both the command rank and
		/// the command ship level its template asks. 0 when not even the root can be had.
		/// </summary>
		public static int maxLevel(int commandRank, int maxCommandShipLevel, string templateId)
		{
			List<string> chain = getChain(getRoot(templateId));
			int level = 0;
			foreach (string id in chain) {
				ObjectTemplate template;
				if (ObjectTemplate.Templates != null && ObjectTemplate.Templates.TryGetValue(id, out template)) {
					if (template.RequiredCommandRank > commandRank || template.RequiredCommandShipLevel > maxCommandShipLevel) {
						break;
					}
				}
				level++;
			}
			return level;
		}

		/// <summary>
		/// The player's walls all stand at one level: each wall upgrade bought puts its template in
		/// the inventory, so the chain is followed from the root as long as the next step is held.
		/// </summary>
		public static string getWallTemplate(string root, Dictionary<string, object> inventory)
		{
			string id = root;
			while (inventory != null) {
				string next = getNext(id);
				if (next == id || !inventory.ContainsKey(next) || System.Convert.ToInt32(inventory[next]) <= 0) {
					break;
				}
				id = next;
			}
			return id;
		}
	}
}
