/*
 * Insignia editor component. Create builds the prefab and stores the owning Edit screen and the
 * starting badge; Start, which Unity runs later, decodes the badge and fills five scroll rows of
 * color and shape choices. Each choice calls setColor or setTexture, which grows the layer list if
 * needed, stores the choice, clears the row's highlights and redraws the preview. Back and Save
 * both return to Edit.editComplete, with null or the re-serialized badge.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Engine;
using UI;
using UnityEngine;
using settings;
using utils;

#endregion

namespace world.ui
{
	public class EditFlag : MonoBehaviour {
		/// <summary>
		/// One entry per layer, each holding the shape index at position 0 and the color index at
		/// position 1.
		/// </summary>
		private List<List<int>> m_badgeData;

		/// <summary>
		/// Base for one clickable choice: it remembers its layer, index and row and controls its
		/// own highlight sprite, which is hidden at creation.
		/// </summary>
		private class Selection {
			protected EditFlag m_controller;
			private GameObject m_selection;
			protected int m_layer;
			protected int m_index;
			protected int m_row;

			public Selection(Transform parent, int layer, int index, EditFlag controller, int row) {
				m_layer = layer;
				m_index = index;
				m_row = row;
				m_controller = controller;
				m_selection = UnityUtils.getTransform(parent.gameObject, "Sprite Highlight").transform.gameObject;
				select(false);
			}

			public void select(bool active) {
				m_selection.SetActive(active);
			}
		}

		private class ColorSelection : Selection {
			public ColorSelection(Transform parent, int layer, int index, EditFlag controller, int row) : base(parent, layer, index, controller, row) {
				var icon = UnityUtils.getTransform(parent.gameObject, "Sprite Icon");
				var sprite = icon.GetComponent<UISprite>();
				sprite.color = AllianceFlag.Colors[layer][index];

				NGUIUtils.setClick(parent.gameObject, onClick);
			}

			/// <summary>
			/// setColor has already cleared every highlight in this row, so the one set here is the
			/// only one left on.
			/// </summary>
			private void onClick() {
				m_controller.setColor(m_layer, m_index, m_row);
				select(true);
			}
		}

		private class TextureSelection : Selection {
			public TextureSelection(Transform parent, int layer, int index, EditFlag controller, int row) : base(parent, layer, index, controller, row){
				var icon = UnityUtils.getTransform(parent.gameObject, "Sprite Icon");
				var texture = icon.GetComponent<UITexture>();
				texture.mainTexture = TextureCache.getTexture(AllianceFlag.Layers[layer][index].Texture);
				texture.transform.localRotation = Quaternion.Euler(0,0, AllianceFlag.Layers[layer][index].Rotation);

				NGUIUtils.setClick(parent.gameObject, onClick);
			}

			private void onClick() {
				m_controller.setTexture(m_layer, m_index, m_row);
				select(true);
			}
		}
		/// <summary>
		/// One list of choices per scroll row, in the order populateItems adds them (rows 0 to 4).
		/// </summary>
		private List<List<Selection>> m_rows = null;
		private Edit m_controller = null;
	
		public static GameObject Create(Edit controller, string badge) {
			var obj =  NGUIUtils.Create("UI/Game/Alliance Edit Insignia");
			var flag = obj.AddComponent<EditFlag>();
			flag.m_controller = controller;
			flag.m_startingBadge = badge;

			return obj;
		}

		private void Start() {
			NGUIUtils.setClick(gameObject, "Button Back", onBack);
			NGUIUtils.setClick(gameObject, "Button Save", onSave);
			m_badgeData = AllianceBadge.deserialize(m_startingBadge);
			var save = UnityUtils.getTransform(gameObject, "Button Save");
			NGUIUtils.setLabel(save.gameObject, "Label", Localizer.lookup("ui", "allianceedit_save", null));

			m_rows = new List<List<Selection>>();
			populateItems();
			recreateBadge();
		}

		void OnDestroy(){
			disposeBadge();
			m_badgeData = null;
			m_controller = null;
		}

		public void setColor(int layer, int index, int row) {
			handleNewLayer(layer, index);
			m_badgeData[layer][1] = index;
			deselect(row);
			recreateBadge();
		}

		public void setTexture(int layer, int index, int row) {
			handleNewLayer(layer, index);
			m_badgeData[layer][0] = index;
			deselect(row);
			recreateBadge();
		}

		private void deselect(int row) {
			foreach(var sel in m_rows[row]) {
				sel.select(false);
			}
		}

		/// <summary>
		/// Appends {0, 0} entries until the layer exists; a one-layer badge given a layer-2 choice
		/// gains two entries.
		/// </summary>
		private void handleNewLayer(int layer, int index) {
			while(layer >= m_badgeData.Count) {
				m_badgeData.Add(new List<int>{ 0, 0 });
			}
		}

		/// <summary>
		/// Keeps the preview object in m_badge so disposeBadge can destroy it in OnDestroy.
		/// </summary>
		private void recreateBadge() {
			var badge = UnityUtils.getTransform(gameObject, "Sprite Insignia");
			m_badge = AllianceBadge.CreateOnSprite(badge.gameObject, m_badgeData, true);
		}

		private void disposeBadge() {
			if(m_badge != null) {
				UnityEngine.Object.Destroy(m_badge);
				m_badge = null;
			}
		}

		private void onBack() {
			m_controller.editComplete(null);
		}

		private void onSave() {
			m_controller.editComplete(AllianceBadge.serialize(m_badgeData));
		}

		/// <summary>
		/// Layer 0 gets only a color row, while layers 1 and 2 each get a color row and a shape
		/// row. The call order fixes the row number each choice passes back to deselect.
		/// </summary>
		private void populateItems() {
			NGUIUtils.setLabel(gameObject, "Label Forground", Localizer.lookup("ui", "allianceedit_foreground", null));
			NGUIUtils.setLabel(gameObject, "Label Background", Localizer.lookup("ui", "allianceedit_background", null));
			populateItems("Scroll View Backing Colors", 0, true);
			populateItems("Scroll View Background Colors", 1, true);
			populateItems("Scroll View Foreground Colors", 2, true);
			populateItems("Scroll View Background Shapes", 1, false);
			populateItems("Scroll View Foreground Shapes", 2, false);
		}

		private string m_startingBadge;
		private GameObject m_badge;

		/// <summary>
		/// The row number is m_rows.Count before this row is added. Table children past length are
		/// hidden, and copies of the first child make up any shortfall. Each item then gets a
		/// choice, and the one matching this layer's stored index is highlighted, if that layer and
		/// slot exist.
		/// </summary>
		private void populateItems(string parent, int layer, bool color) {
			var scroll = UnityUtils.getTransform(gameObject, parent);
			var view = UnityUtils.getTransform(scroll.gameObject, "Table");
			var dpanel = view.GetComponent<UITable>();
			var list = new List<Selection>();
			var count = m_rows.Count;
			int m_dataIndex = color ? 1 : 0;

			int length = color ? AllianceFlag.Colors[layer].Count : AllianceFlag.Layers[layer].Count;

			for(int i = 0; i < view.childCount; i++) {
				view.GetChild(i).gameObject.SetActive(i < length);
			}
			
			var d = length - view.childCount;
			for(int i = 0; i < d; i++) {
				UnityUtils.copy(view.GetChild(0).gameObject);
			}
			
			for(int i = 0; i < length; i++) {
				if(color) {
					list.Add(new ColorSelection(view.GetChild(i), layer, i, this, count));
				} else {
					list.Add(new TextureSelection(view.GetChild(i), layer, i, this, count));
				}

				if(layer < m_badgeData.Count && m_dataIndex < m_badgeData[layer].Count && m_badgeData[layer][m_dataIndex] == i) {
					list[list.Count-1].select(true);
				}
			}

			// Children were shown, hidden or added, so the table is asked to lay out again.
			dpanel.repositionNow = true;
			
			m_rows.Add(list);
		}
	}
}
