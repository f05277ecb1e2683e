using UnityEngine;

namespace Engine {
/// <summary>
/// A notice: a popup with a header, the text and a single Ok button, without the icons of the
/// query popups. The result callback, when given, hears the Ok.
/// </summary>
public class BannerLayer : PopupLayer {

	public BannerLayer(string desc, onResult result = null, object data = null)
		: base(desc, EType.Ok, result, data) {
		ShowIcons = false;
	}
}
}
