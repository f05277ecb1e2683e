using UnityEngine;

namespace Engine {
/// <summary>
/// A notice: a popup with a header, the text (and what Insert adds) and a single Ok button. The
/// result callback, when given, hears the Ok with the caller's data.
/// </summary>
public class BannerLayer : PopupLayer {

	public BannerLayer(string desc, onResult result = null, object data = null)
		: base(desc, EType.Ok, result, data) {
	}
}
}
