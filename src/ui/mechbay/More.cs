using System.Collections.Generic;
using UnityEngine;
using utils;
using world;
using world.ui.mechbay;

namespace ui.mechbay
{
	/// <summary>
	/// The button at the end of a type's parts in the store that lists the parts of lower levels
	/// too.
	/// </summary>
	public class More : Row
	{
		private ComponentList m_list;
		private string m_type;
		private Dictionary<GameObject, EventDelegate.Callback> m_clicks = new Dictionary<GameObject, EventDelegate.Callback>();

		public More(ComponentList list, string type)
		{
			m_list = list;
			m_type = type;
		}

		protected override string Prefab
		{
			get { return "UI/Combat/ComponentMore"; }
		}

		protected override void init(GameObject obj, Mech mech, bool inventory)
		{
			NGUIUtils.setLabel(obj, "Label", Localizer.lookup("ui", "loadoutShowMore"));
			EventDelegate.Callback click = onClicked;
			m_clicks[obj] = click;
			NGUIUtils.setClick(obj, click, true);
		}

		protected override void release(GameObject obj)
		{
			EventDelegate.Callback click;
			if (m_clicks.TryGetValue(obj, out click))
			{
				NGUIUtils.setClick(obj, click, false);
				m_clicks.Remove(obj);
			}
		}

		private void onClicked()
		{
			m_list.showMore(m_type);
		}
	}
}
