using System;
using System.Collections.Generic;

namespace world
{
	/// <summary>
	/// One piece of news shown as a "New" badge: something the player got and has not looked at
	/// yet. Its Id names the item (an object or component template id, with the mech's id added
	/// for news about one mech). Each kind of news derives from it with its category.
	/// </summary>
	public class NewsEntry
	{
		public NewsCategory Category;
		public string Id;
		public bool Valid = true;

		public NewsEntry()
		{
		}

		protected NewsEntry(NewsCategory category)
		{
			Category = category;
		}

		public virtual void init(string id)
		{
			Id = id;
		}

		/// <summary>
		/// The entry counts toward a badge until it is looked at.
		/// </summary>
		public virtual bool isCountable(Player player)
		{
			return Valid;
		}
	}
}
