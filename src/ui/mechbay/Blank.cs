using UnityEngine;
using world;

namespace ui.mechbay
{
	/// <summary>
	/// The spacer row after each row of parts, where the options panel of a part opens.
	/// </summary>
	public class Blank : Row
	{
		public Blank()
		{
		}

		protected override string Prefab
		{
			get { return "UI/Combat/ComponentBlank"; }
		}

		protected override void init(GameObject obj, Mech mech, bool inventory)
		{
			obj.name = "Blank";
		}
	}
}
