using UnityEngine;
using utils;

namespace Engine {
/// <summary>
/// Popup layer whose two buttons can carry their own text: LeftButtonText on the left (No)
/// button and RightButtonText on the right (Yes) one. createShowMePopup makes the usual
/// "Ok / Show me" query, which answers Yes for "Show me".
/// </summary>
public class GenericPopupLayer : PopupLayer {

	public string LeftButtonText = null;
	public string RightButtonText = null;

	public GenericPopupLayer(string desc, EType type, onResult result, object data)
		: base(desc, type, result, data) {
	}

	public GenericPopupLayer(string desc, EType type, onResult result)
		: base(desc, type, result, null) {
	}

	public static GenericPopupLayer createShowMePopup(string desc, onResult result, object data = null) {
		GenericPopupLayer layer = new GenericPopupLayer(desc, EType.YesNo, result, data);
		layer.LeftButtonText = Localizer.lookup("ui", "ok");
		layer.RightButtonText = Localizer.lookup("ui", "showMe");
		return layer;
	}

	protected override void initController(PopupController popupController) {
		base.initController(popupController);
		if(LeftButtonText != null || RightButtonText != null) {
			// A side left unset keeps its usual label.
			popupController.ButtonLabels = new string[] {
				LeftButtonText ?? Localizer.lookup("ui", "no", null),
				RightButtonText ?? Localizer.lookup("ui", "yes", null)
			};
		}
	}
}
}
