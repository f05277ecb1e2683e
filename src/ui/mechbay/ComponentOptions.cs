using System.Collections.Generic;
using settings;
using UnityEngine;
using utils;
using world;

namespace ui.mechbay
{
	/// <summary>
	/// The options panel of a part in the loadout screen: a header, the part's stats and up to three
	/// buttons. The caller fills the fields right after CreateComponentOptions; Start builds the
	/// panel from them before the next frame. The caller destroys the panel's gameObject.
	/// </summary>
	public class ComponentOptions : MonoBehaviour
	{
		private const int BUTTONS = 3;

		public delegate void onClick();
		public onClick OnButton1;
		public onClick OnButton2;
		public onClick OnButton3;

		public List<string> ButtonLabels;
		public List<int[]> ButtonCosts;
		public List<int> ButtonXP;
		public List<string> StatHeaders;
		public List<string> StatValues;
		public string Header = string.Empty;
		public string SlotType;
		public bool Inventory;
		public Vector3 Offset;
		public ComponentTemplate Template;
		public Mech Mech;

		/// <summary>
		/// template is null for the options of a locked slot type.
		/// </summary>
		public static ComponentOptions CreateComponentOptions(Mech mech, ComponentTemplate template)
		{
			GameObject panel = NGUIUtils.Create("UI/Combat/ComponentOptions", NGUIUtils.ANCHOR_WINDOWS);
			ComponentOptions options = panel.AddComponent<ComponentOptions>();
			options.Mech = mech;
			options.Template = template;
			return options;
		}

		/// <summary>
		/// Runs inside AddComponent, so the defaults are in place before the caller sets fields.
		/// </summary>
		private void Awake()
		{
			ButtonLabels = new List<string> { null, null, null };
			ButtonCosts = new List<int[]> { null, null, null };
			ButtonXP = new List<int> { 0, 0, 0 };
			StatHeaders = new List<string>();
			StatValues = new List<string>();
			Offset = Vector3.zero;
		}

		private void Start()
		{
			transform.localPosition = Offset;
			NGUIUtils.setLabel(gameObject, "Label Header", Header);
			UnityUtils.setActive(UnityUtils.getTransform(gameObject, "Inventory"), Inventory);

			addStats();

			onClick[] callbacks = { OnButton1, OnButton2, OnButton3 };
			EventDelegate.Callback[] clicks = { onButton1, onButton2, onButton3 };
			for (int i = 0; i < BUTTONS; i++)
			{
				Transform button = UnityUtils.getTransform(gameObject, "Button " + (i + 1));
				if (button == null)
				{
					continue;
				}
				bool shown = ButtonLabels[i] != null && callbacks[i] != null;
				button.gameObject.SetActive(shown);
				if (shown)
				{
					NGUIUtils.setLabel(button.gameObject, "Label", ButtonLabels[i]);
					if (ButtonCosts[i] != null || ButtonXP[i] != 0)
					{
						UnityUtils.updateCostButton(button.gameObject, ButtonCosts[i], ButtonXP[i], null);
					}
					NGUIUtils.setClick(button.gameObject, clicks[i], true);
				}
			}
		}

		/// <summary>
		/// One row per stat, copied from the "Stat" row of the panel; no stats removes that row.
		/// </summary>
		private void addStats()
		{
			Transform template = UnityUtils.getTransform(gameObject, "Stat");
			if (template == null)
			{
				return;
			}
			if (StatValues.Count == 0)
			{
				DestroyImmediate(template.gameObject);
				return;
			}

			List<Transform> rows = new List<Transform> { template };
			while (rows.Count < StatValues.Count)
			{
				rows.Add(UnityUtils.copy(template.gameObject).transform);
			}
			for (int i = 0; i < rows.Count; i++)
			{
				rows[i].name = "Stat " + (i + 1);
				NGUIUtils.setLabel(rows[i].gameObject, "Label Header", i < StatHeaders.Count ? StatHeaders[i] : string.Empty);
				NGUIUtils.setLabel(rows[i].gameObject, "Label Value", StatValues[i]);
			}
		}

		private void onButton1()
		{
			OnButton1();
		}

		private void onButton2()
		{
			OnButton2();
		}

		private void onButton3()
		{
			OnButton3();
		}
	}
}
