using System.Collections.Generic;

namespace settings
{
	/// <summary>
	/// The upgrade chains of the templates: each template id leads back to the root of its chain.
	/// </summary>
	public class UpgradeMatrix
	{
		private static Dictionary<string, string> m_roots = new Dictionary<string, string>();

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
	}
}
