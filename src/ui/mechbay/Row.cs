using System.Collections.Generic;
using UnityEngine;
using world;

namespace ui.mechbay
{
	/// <summary>
	/// One row of the loadout's component list. The list recycles its items: initItem builds the
	/// row's widgets under the item it is given, deinit is called for each child before it is
	/// destroyed, so a row forgets widgets that are gone.
	/// </summary>
	public abstract class Row
	{
		protected List<GameObject> m_objects = new List<GameObject>();

		protected abstract string Prefab { get; }

		public virtual void initItem(Transform item, Mech mech, bool inventory)
		{
			GameObject obj = NGUITools.AddChild(item.gameObject, utils.TemplateCache.getTemplate(Prefab));
			obj.transform.localPosition = Vector3.zero;
			m_objects.Add(obj);
			init(obj, mech, inventory);
		}

		/// <summary>
		/// Fills the widgets of a newly built item.
		/// </summary>
		protected abstract void init(GameObject obj, Mech mech, bool inventory);

		public void deinit(GameObject child)
		{
			if (m_objects.Remove(child))
			{
				release(child);
			}
		}

		/// <summary>
		/// Drops what the row keeps for one of its widgets.
		/// </summary>
		protected virtual void release(GameObject obj)
		{
		}

		public virtual void deselect()
		{
		}

		/// <summary>
		/// Called every 1.5 s to refresh what changes over time.
		/// </summary>
		public virtual void update()
		{
		}

		public void dispose()
		{
			foreach (GameObject obj in m_objects)
			{
				release(obj);
			}
			m_objects.Clear();
		}
	}
}
