using UnityEngine;
using utils;
using world;

namespace ui.mechbay
{
	/// <summary>
	/// The title row above the parts of one component type.
	/// </summary>
	public class Header : Row
	{
		private string m_type;

		public Header(string type)
		{
			m_type = type;
		}

		protected override string Prefab
		{
			get { return "UI/Combat/ComponentHeader"; }
		}

		protected override void init(GameObject obj, Mech mech, bool inventory)
		{
			NGUIUtils.setLabel(obj, "Label", Localizer.lookup("components", m_type));
		}
	}
}
