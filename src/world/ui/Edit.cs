/*
 * Drives the alliance settings form. initScreen wires the buttons and builds the type and
 * minimum-rating pickers. It fills the name, badge, region and pickers from the player's alliance,
 * or from a random badge and the device region when there is none. Badge and region edits hide the
 * form and open a child view, which hands control back through editComplete or onRegionSelected.
 * onAction validates the name, blocks repeat presses with m_waiting and sends every field to the
 * alliance's modify call. Subclasses can change the action label, cost, default name and whether
 * the name can be edited.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Collections;
using Cmd = System.Collections.IEnumerator;
using UnityEngine;
using UI;
using utils;
using settings;
using Engine;
using Json = System.Collections.Generic.Dictionary<string, object>;
#endregion

namespace world.ui {
	public class Edit : BaseScreen {
		/// <summary>
		/// Insignia editor opened by onEdit; set only while it is showing, and destroyed on
		/// dispose, on activate or in editComplete.
		/// </summary>
		private GameObject m_editFlag = null;
		private GameObject m_badge = null;
		/// <summary>
		/// Region picker opened by onRegion; cleared when a region is chosen, or destroyed on
		/// dispose or activate.
		/// </summary>
		private GameObject m_regionSelector = null;

		private TypeControl m_type;
		private MinRatingControl m_minRating;

		/// <summary>
		/// Pending region key that onAction sends; it is also used to look up the label text under
		/// "regions".
		/// </summary>
		protected string m_region;
		/// <summary>
		/// Serialized badge that onAction sends; EditFlag starts from this string and returns an
		/// edited one through editComplete.
		/// </summary>
		protected string m_badgeData;

		/// <summary>
		/// True while a modify request is in flight, so further taps on the action button send
		/// nothing until the result arrives.
		/// </summary>
		protected bool m_waiting;

		public Edit(Transform parent, AllianceScreenController controller) : base(parent, controller) {
		}

		public override void dispose() {
			disposeEditFlag();
			disposeBadge();
			disposeRegionSelector();

			base.dispose();
		}

		/// <summary>
		/// Whether the screen is being shown or hidden, any open region picker or insignia editor
		/// is closed so no child view outlives the switch.
		/// </summary>
		public override void activate(bool active) {
			base.activate(active);
			disposeRegionSelector();
			disposeEditFlag();
		}

		protected override GameObject CreateScreen() {
			return NGUIUtils.Create("UI/Game/Alliance Create");
		}

		public override void initScreen() {
			NGUIUtils.setClick(m_screen, "Button Create", onAction);
			NGUIUtils.setClick(m_screen, "Button Edit", onEdit);

			var name = UnityUtils.getTransform(m_screen, "Alliance Name Input");
	
			NGUIUtils.setLabel(name.gameObject, "Label Header", Localizer.lookup("ui", "alliancecreate_name", null));

			var type = UnityUtils.getTransform(m_screen, "Alliance Type");
			NGUIUtils.setLabel(type.gameObject, "Label Header", Localizer.lookup("ui", "alliancecreate_type", null));
			m_type = new TypeControl(type);
			m_type.init(m_screen);

			var rating = UnityUtils.getTransform(m_screen, "Minimum Ratings");
			NGUIUtils.setLabel(rating.gameObject, "Label Header", Localizer.lookup("ui", "alliancecreate_rating", null));
			m_minRating = new MinRatingControl(rating);

			var region = UnityUtils.getTransform(m_screen, "Region");
			NGUIUtils.setLabel(region.gameObject, "Label Header", Localizer.lookup("ui", "alliancecreate_region", null));
			NGUIUtils.setClick(region.gameObject, "Sprite Card", onRegion);

			// The name input is looked up again for its UIInput. When AllowNameEdit is false (the
			// default), the input and its collider are both disabled, so the field only displays
			// text.
			name = UnityUtils.getTransform(m_screen, "Alliance Name Input");
			var ALInput = name.GetComponent<UIInput>();
			ALInput.defaultText = DefaultName;
			if(!AllowNameEdit) {
				ALInput.enabled = false;
				name.collider.enabled = false;
			}
			// With an existing alliance the form starts from its insignia, region, name, type and
			// rating requirement; otherwise from a random badge and the device's region.
			if(world.alliance.Alliance.PlayerAlliance != null) {
				var info = world.alliance.Alliance.PlayerAlliance.Info;
				m_badgeData = info.Insignia;
				m_region = info.Region;
				ALInput.value = info.Name;
				m_type.init(info.InvitationalLevel);
				m_minRating.init(info.RatingRequirement);
			} else {
				m_badgeData = AllianceBadge.CreateRandom();
				m_region = Regions.getDeviceRegion();
			}
			var btn = UnityUtils.getTransform(m_screen, "Button Create");
			NGUIUtils.setLabel(btn.gameObject, "Label", Localizer.lookup("ui", ActionName, null));
			NGUIUtils.setLabel(m_screen, "Button Edit", Localizer.lookup("ui", "alliancecreate_edit", null));
			// Runs after the action label is set because, when a cost exists, updateCost
			// overwrites that label with the price.
			updateCost();

			updateBadge();
			updateRegion();

			base.initScreen();
		}

		protected virtual string ActionName {
			get {
				return "alliance_save";
			}
		}

		protected virtual int[] ActionCost {
			get {
				return null;
			}
		}

		/// <summary>
		/// The base version reads the player's alliance name, so PlayerAlliance must be non-null
		/// when initScreen runs.
		/// </summary>
		protected virtual string DefaultName {
			get {
				return world.alliance.Alliance.PlayerAlliance.Info.Name;
			}
		}

		protected world.alliance.InvitationalLevel InvitationalLevel {
			get {
				return m_type.Level;
			}
		}

		protected int MinRating {
			get {
				return m_minRating.MinRating;
			}
		}

		protected virtual bool AllowNameEdit {
			get {
				return false;
			}
		}

		protected virtual string ButtonHeader {
			get {
				return string.Empty;
			}
		}

		/// <summary>
		/// The same name goes into both of the first two modify arguments. The loading overlay and
		/// m_waiting stay on until onAllianceModifyResult runs.
		/// </summary>
		protected virtual void onAction() {
			if(!m_waiting && validate()) {
				m_waiting = true;
				UIDispatcher.Instance.OnLoading(true);
				string name = getName();
				world.alliance.Alliance.PlayerAlliance.modify(name, name, null, InvitationalLevel, m_badgeData, m_region, MinRating, onAllianceModifyResult);
			}
		}

		/// <summary>
		/// Rejects null, empty and whitespace-only names: "   " fails while " a " passes.
		/// </summary>
		bool validateName(string name){
			if(string.IsNullOrEmpty(name)){
				return false;
			}
			if(TextUtils.isAllWhiteSpace(name)){
				return false;
			}
			return true;
		}

		protected bool validate() {
			string name = getName();
			if(!validateName(name)) {
			// The error popup shows the current badge through onAddInsignia and also renders on
			// the UI camera.
			var pop = new PopupLayer(Localizer.lookup("alliances", "create_emptyName", null), PopupLayer.EType.Ok);
				pop.Header = Localizer.lookup("alliances", "create_emptyNameHeader", null);
				pop.Insert = onAddInsignia;
				pop.AdditionalCameras.Add(NGUIUtils.UiCam);
				LayerManager.Current.addLayer(pop);
				
				return false;
			}			
			return true;
		}

		void onAddInsignia(Transform trans) {
			AllianceBadge.CreateForPopup(trans, m_badgeData);
		}

		/// <summary>
		/// Clears the busy state first. The result's Error value is appended to both lookup keys,
		/// so an error E reads alliance_error_desc_E and alliance_error_header_E. On success the
		/// controller restarts.
		/// </summary>
		void onAllianceModifyResult(world.alliance.AllianceResult result) {
			m_waiting = false;
			UIDispatcher.Instance.OnLoading(false);
			if(!result.isOK()) {
				var body = Localizer.lookup("notices", "alliance_error_desc_" + result.Error, null);
				var header = Localizer.lookup("notices", "alliance_error_header_" + result.Error, null);

				var pop = new PopupLayer(body, PopupLayer.EType.Ok);
				pop.Header = header;
				pop.Insert = onAddInsignia;
				LayerManager.Current.addLayer(pop);
			} else {
				m_controller.restart();
			}
		}

		protected string getName() {
			var name = UnityUtils.getTransform(m_screen, "Alliance Name Input");
			var ALInput = name.GetComponent<UIInput>();

			return ALInput.value;
		}

		/// <summary>
		/// Hides the form and opens EditFlag on the current badge string; EditFlag reports back
		/// through editComplete.
		/// </summary>
		void onEdit() {
			show(false);
			m_editFlag = EditFlag.Create(this, m_badgeData);
		}

		void onRegion() {
			show(false);
			m_regionSelector = RegionSelector.Create(m_screen.transform, onRegionSelected, "Any");
		}

		/// <summary>
		/// A null result keeps the stored region. In every case the form is shown again and the
		/// picker reference is dropped.
		/// </summary>
		void onRegionSelected(string result) {
			show(true);
			if(result != null) {
				m_region = result;
				updateRegion();
			}
			m_regionSelector = null;
		}

		/// <summary>
		/// data is null when the editor was backed out of, which keeps the old badge. The editor
		/// object is destroyed after a 0.01-second delay rather than at once.
		/// </summary>
		public void editComplete(string data) {
			if(data != null) {
				m_badgeData = data;
				updateBadge();
			}
			UnityEngine.Object.Destroy(m_editFlag, 0.01f);
			m_editFlag = null;
			show(true);
		}

		/// <summary>
		/// Draws m_badgeData onto the form's insignia sprite and keeps the returned object so
		/// disposeBadge can destroy it.
		/// </summary>
		void updateBadge() {
			var badge = UnityUtils.getTransform(m_screen, "Sprite Insignia");
			m_badge = AllianceBadge.CreateOnSprite(badge.gameObject, m_badgeData, true);
		}

		void updateRegion() {
			NGUIUtils.setLabel(m_screen, "Label Region", Localizer.lookup("regions", m_region, null));
		}

		void disposeBadge() {
			if(m_badge != null) {
				UnityEngine.Object.Destroy(m_badge);
				m_badge = null;
			}
		}

		void disposeRegionSelector(){
			if(m_regionSelector != null) {
				UnityEngine.Object.Destroy(m_regionSelector);
				m_regionSelector = null;
			}
		}

		void disposeEditFlag() {
			if(m_editFlag != null) {
				UnityEngine.Object.Destroy(m_editFlag);
				m_editFlag = null;
			}
		}

		/// <summary>
		/// With no ActionCost the resource icon is hidden and the label keeps the action text.
		/// Otherwise CostUtils.nonZeroIndex picks the resource slot and its icon is shown. The
		/// label shows that slot's amount, in white when the home player can pay and in
		/// TextUtils.INVALID_COLOR when not.
		/// </summary>
		protected void updateCost() {
			var btn = UnityUtils.getTransform(m_screen, "Button Create");
			var icon = UnityUtils.getTransform(btn.gameObject, "Sprite Resource");
            NGUIUtils.setLabel(btn.gameObject, "Label Header", ButtonHeader);
			var cost = ActionCost;
			if(cost == null) {
				icon.gameObject.SetActive(false);
			} else {
				var player = Player.getPlayer(UserSerialization.ELocation.Home);
				int rsrc = CostUtils.nonZeroIndex(cost);
				UnityUtils.setButtonResourceIcon(icon.gameObject, rsrc);
				var color = player.canBuy(cost) == Player.EBuyResult.Success ? Color.white : TextUtils.INVALID_COLOR;
				NGUIUtils.setLabel(btn.gameObject, "Label", TextUtils.getResourceString(rsrc, cost[rsrc]), color);
			}
		}

		/// <summary>
		/// Steps an index through 0 to Max-1 with the Next and Previous buttons, wrapping at both
		/// ends, and writes text(index) into the named label. The constructor already calls
		/// updateText, so a subclass's text must cope with fields that are not yet set.
		/// </summary>
		private class ListControl {
			private Transform m_parent;
			private string m_label;
			private int m_index;
			public ListControl(Transform parent, string label) {
				m_parent = parent;
				m_label = label;
				NGUIUtils.setClick(parent.gameObject, "Button Next", onNext);
				NGUIUtils.setClick(parent.gameObject, "Button Previous", onPrevious);
				updateText();
			}

			/// <summary>
			/// Wraps forward: with Max 3, index 2 becomes 3 % 3 = 0.
			/// </summary>
			private void onNext() {
				m_index++;
				m_index %= Max;
				updateText();
			}

			/// <summary>
			/// Wraps backward: with Max 3, index 0 becomes -1 and is reset to 2.
			/// </summary>
			private void onPrevious() {
				m_index--;
				if(m_index < 0) {
					m_index = Max -1;
				}
				updateText();
			}


			private void updateText() {
				NGUIUtils.setLabel(m_parent.gameObject, m_label, text(m_index));
			}

			/// <summary>
			/// Lets subclasses load a stored value; the index is kept as given and the label is
			/// refreshed.
			/// </summary>
			protected void initIndex(int index) {
				m_index = index;
				updateText();
			}

			protected virtual int Index {
				get {
					return m_index;
				}
			}

			protected virtual int Max {
				get {
					return 0;
				}
			}

			protected virtual string text(int index) {
				return null;
			}
		}

		/// <summary>
		/// Casts the index straight to InvitationalLevel, so the values 0 to 2 are the choices. The
		/// screen's Disabled object is shown only for invite_only.
		/// </summary>
		private class TypeControl : ListControl {
			private Transform m_disabled;

			public TypeControl(Transform parent) : base(parent, "Label Type") {
			}

			/// <summary>
			/// Finds Disabled after construction. The base constructor has already called text
			/// while m_disabled was null, which is why text checks it.
			/// </summary>
			public void init(GameObject screen) {
				m_disabled = UnityUtils.getTransform(screen, "Disabled");
			}

			public world.alliance.InvitationalLevel Level {
				get {
					return (world.alliance.InvitationalLevel)Index;
				}
			}

			public void init(world.alliance.InvitationalLevel level) {
				initIndex((int)level);
			}

			protected override int Max {
				get {
					return 3;
				}
			}

			protected override string text(int index) {
				var type = (world.alliance.InvitationalLevel)index;
				if(m_disabled != null) {
					m_disabled.gameObject.SetActive(type == world.alliance.InvitationalLevel.invite_only);
				}
				return world.alliance.Alliance.InviteLocale(type);
			}
		}

		/// <summary>
		/// Each step is ClientSettings.AllianceMinRatingOffset points. With an offset of 100 and a
		/// maximum of 1000, Max is 1000 / 100 + 1 = 11 steps covering 0 to 1000. init(250) stores
		/// index 2, which is shown and returned as 200.
		/// </summary>
		private class MinRatingControl : ListControl {
			public MinRatingControl(Transform parent) : base(parent, "Label Ratings") {
			}

			public int MinRating {
				get {
					return Index * ClientSettings.AllianceMinRatingOffset;
				}
			}

			public void init(int rating) {
				initIndex(rating / ClientSettings.AllianceMinRatingOffset);
			}

			protected override int Max {
				get {
					return ClientSettings.AllianceMinRatingMax / ClientSettings.AllianceMinRatingOffset + 1;
				}
			}

			/// <summary>
			/// Formats MinRating, which reads the stored index rather than the argument; the two
			/// are equal when called from updateText.
			/// </summary>
			protected override string text(int index) {
				return world.alliance.Alliance.RatingAsString(MinRating);
			}
		}
	}
}
