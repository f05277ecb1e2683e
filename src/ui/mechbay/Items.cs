/*
 * Fills one mech bay row with up to three part panels. init shows a panel, "Item 1" to "Item 3",
 * for each template and hides the rest. For each part shown it sets the labels, builds the display
 * model and rarity effect, sets the lock and hooks the click. It keeps a Panel record holding what
 * the click needs. release unhooks and drops the records of one row object. deselect turns every
 * toggle off, and update re-evaluates every lock.
 */
using System.Collections.Generic;
using settings;
using UnityEngine;
using utils;
using world;
using world.ui.mechbay;

namespace ui.mechbay
{
	/// <summary>
	/// A row of up to three parts; a null entry leaves its panel hidden. Clicking a panel opens the
	/// part's options in the list.
	/// </summary>
	public class Items : Row
	{
		private const int PANELS = 3;
		private const string MODEL_NAME = "COMPONENT_MODEL";

		private List<ComponentTemplate> m_templates;
		private ComponentList m_list;
		private bool m_inventory;
		private Mech m_mech;
		/// <summary>
		/// Records for the shown parts. Each keeps its Row, so release removes only those of the
		/// row object being released.
		/// </summary>
		private List<Panel> m_panels = new List<Panel>();

		private class Panel
		{
			public GameObject Obj;
			public ComponentTemplate Template;
			public ComponentList List;
			public GameObject Row;

			public void onClicked()
			{
				// The panel's own toggle is turned on before the list is told. deselect turns all
				// of them off again.
				UIToggle toggle = Obj.GetComponent<UIToggle>();
				if (toggle != null)
				{
					toggle.value = true;
				}
				List.storageClicked(Template, Obj);
			}
		}

		public Items(List<ComponentTemplate> templates, ComponentList list, bool inventory)
		{
			m_templates = templates;
			m_list = list;
			m_inventory = inventory;
		}

		protected override string Prefab
		{
			get { return "UI/Combat/ComponentItems"; }
		}

		protected override void init(GameObject obj, Mech mech, bool inventory)
		{
			m_mech = mech;
			for (int i = 0; i < PANELS; i++)
			{
				Transform t = UnityUtils.getTransform(obj, "Item " + (i + 1));
				// Templates past the third are never shown. With two templates, Item 3 gets null
				// and is hidden.
				ComponentTemplate template = i < m_templates.Count ? m_templates[i] : null;
				t.gameObject.SetActive(template != null);
				if (template == null)
				{
					continue;
				}

				Panel panel = new Panel();
				panel.Obj = t.gameObject;
				panel.Template = template;
				panel.List = m_list;
				panel.Row = obj;
				m_panels.Add(panel);

				NGUIUtils.setLabel(t.gameObject, "Label Name", template.Name);
				// The slot level is shown through a "roman_<level>" ui string; level 2 looks up
				// "roman_2".
				NGUIUtils.setLabel(t.gameObject, "Label Level", Localizer.lookup("ui", "roman_" + template.RequiredSlotLevel.ToString()));
				// Only inventory rows show a count, read from the home player.
				if (m_inventory)
				{
					Player player = Player.getPlayer(UserSerialization.ELocation.Home);
					NGUIUtils.setLabel(t.gameObject, "Label Count", player.inventoryCount(template.Id).ToString());
				}

				GameObject model = UnityUtils.createDisplayObject(t, template.getModelTemplate(), template.DisplayScale);
				model.name = MODEL_NAME;
				UnityUtils.SetLayer(model, NGUIUtils.LAYER_UI_OBJECT);
				model.transform.localPosition = template.displayOffset();
				template.modifyModel(model);
				ComponentList.addRarityFX(t, template, 160, NGUIUtils.LAYER_UI_OBJECT);

				updateLock(panel);
				NGUIUtils.setClick(t.gameObject, panel.onClicked, true);
			}
		}

		/// <summary>
		/// A part is locked while its slot level is not reached or its certificate is missing.
		/// </summary>
		private void updateLock(Panel panel)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int slotLevel = player.MechData.getComponentSlotLevel(m_mech.Id, Player.getComponentTypeIndex(panel.Template.Type));
			// A part that needs slot level 3 in a slot at level 2 is locked, since 3 > 2. At slot
			// level 3 it is locked only if the certificate check fails for this mech.
			bool locked = panel.Template.RequiredSlotLevel > slotLevel || panel.Template.isCertLocked(m_mech.Id);
			UnityUtils.setActive(UnityUtils.getTransform(panel.Obj, "Locked"), locked);
		}

		protected override void release(GameObject obj)
		{
			m_panels.RemoveAll(delegate(Panel panel)
			{
				if (panel.Row != obj)
				{
					return false;
				}
				// The click is unhooked through the same panel's delegate it was hooked with,
				// before the record is dropped.
				NGUIUtils.setClick(panel.Obj, panel.onClicked, false);
				return true;
			});
		}

		public override void deselect()
		{
			foreach (Panel panel in m_panels)
			{
				UIToggle toggle = panel.Obj.GetComponent<UIToggle>();
				if (toggle != null)
				{
					toggle.value = false;
				}
			}
		}

		public override void update()
		{
			foreach (Panel panel in m_panels)
			{
				updateLock(panel);
			}
		}
	}
}
