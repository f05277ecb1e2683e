using System.Collections.Generic;

namespace settings
{
	public partial class UpgradeMatrix
	{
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
	}
}
