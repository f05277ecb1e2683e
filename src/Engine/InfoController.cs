using UnityEngine;
using utils;
using world;

namespace Engine {
/// <summary>
/// Fills an info window in Start from the fields its InfoLayer sets (title, description, info
/// text, z position) and from the properties that subclasses override: which bars show, the cap
/// line, and the purchase button or the twin purchase/bribe buttons. Clicks on the buttons go to
/// OnPurchaseClick and OnBribeClick; the close button closes the window through its layer.
/// </summary>
public class InfoController : MonoBehaviour {

	public delegate void onEvent();

	public string Title;
	public string Desc;
	public string Info;
	public float Position = 0f;
	public InfoLayer Layer;

	protected bool m_closed = false;
	private Color m_textColor = Color.white;

	private static readonly string[] PURCHASE_BUTTONS = { "Button Purchase", "Button Purchase 2" };
	private static readonly string[] TWIN_BUTTONS = { "2 Buttons", "2 Buttons 2" };
	private static readonly string[] BARS = { "1 Progress Bar", "2 Progress Bar", "3 Progress Bar", "4 Progress Bar" };

	protected virtual void Start() {
		NGUIUtils.setLabel(gameObject, "Label Title", Title);
		NGUIUtils.setLabel(gameObject, "Label Desc", Desc);
		NGUIUtils.setLabel(gameObject, "Label Info", Info);
		if(Position != 0f) {
			Vector3 pos = transform.localPosition;
			pos.z = Position;
			transform.localPosition = pos;
		}
		NGUIUtils.setClick(gameObject, "Button Close", close);

		if(!ShowBars) {
			foreach(string bar in BARS) {
				Transform t = UnityUtils.getTransform(gameObject, bar);
				if(t != null)
					t.gameObject.SetActive(false);
			}
		}

		setCap();
		setButtons();
	}

	//Overridables///////////////////
	protected virtual bool ShowBars {
		get { return false; }
	}

	protected virtual bool ShowPurchaseButton {
		get { return false; }
	}

	protected virtual bool ShowTwinButton {
		get { return false; }
	}

	// Names of the button objects in the window.
	protected virtual string PurchaseButton {
		get { return PURCHASE_BUTTONS[0]; }
	}

	protected virtual string TwinPurchaseButton {
		get { return TWIN_BUTTONS[0]; }
	}

	protected virtual string PurchaseButtonLabel {
		get { return Localizer.lookup("ui", "ok"); }
	}

	protected virtual Color PurchaseButtonLabelColor {
		get { return TextColor; }
	}

	protected virtual string BribeButtonHeader {
		get { return Localizer.lookup("ui", "objectUpgrade_bribeHeader"); }
	}

	protected virtual string BribeButtonLabel {
		get { return string.Empty; }
	}

	protected virtual Color BribeButtonLabelColor {
		get { return TextColor; }
	}

	protected virtual string TimerLabel {
		get { return string.Empty; }
	}

	// The colour the purchase label has in the window's prefab.
	protected Color TextColor {
		get { return m_textColor; }
	}

	/// <summary>
	/// The cap line of the window, or null when it shows none.
	/// </summary>
	protected virtual string Cap(Player player) {
		return null;
	}

	/// <summary>
	/// Shows the cap in a window-specific way; false leaves it to the plain "Label Cap".
	/// </summary>
	protected virtual bool setCapInfo(GameObject parent, string cap) {
		Transform t = UnityUtils.getTransform(parent, "Label Cap 2");
		if(t != null)
			t.gameObject.SetActive(false);
		return false;
	}

	/// <summary>
	/// Shows the cost on the purchase button; a window without a cost shows none.
	/// </summary>
	protected virtual void updatePurchaseButton(GameObject button) {
		foreach(string resource in new string[] { "Resource 1", "Resource 2" }) {
			Transform t = UnityUtils.getTransform(button, resource);
			if(t != null)
				t.gameObject.SetActive(false);
		}
	}

	protected virtual void updateBribeButton(GameObject button) {
		NGUIUtils.setLabel(button, "Label Header", BribeButtonHeader);
		NGUIUtils.setLabel(button, "Label", BribeButtonLabel, BribeButtonLabelColor);
		NGUIUtils.setLabel(button, "Label Timer", TimerLabel);
	}

	protected virtual void OnPurchaseClick() {
		close();
	}

	protected virtual void OnBribeClick() {
		close();
	}

	//Closing////////////////////////
	/// <summary>
	/// Closes the window: its layer is removed, which destroys the window. Runs once.
	/// </summary>
	protected void close() {
		if(m_closed)
			return;
		m_closed = true;
		if(Layer != null && LayerManager.Current != null) {
			LayerManager.Current.removeLayer(Layer);
		} else {
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Leaves the window after its action is done.
	/// </summary>
	protected void exit() {
		close();
	}

	//Helpers////////////////////////
	private void setCap() {
		Transform capLabel = UnityUtils.getTransform(gameObject, "Label Cap");
		string cap = Cap(Player.getPlayer(UserSerialization.ELocation.Home));
		bool shown = cap != null && setCapInfo(gameObject, cap);
		if(capLabel != null) {
			capLabel.gameObject.SetActive(cap != null && !shown);
			if(cap != null && !shown)
				NGUIUtils.setLabel(gameObject, "Label Cap", cap);
		}
	}

	private void setButtons() {
		foreach(string name in PURCHASE_BUTTONS)
			setActive(name, false);
		foreach(string name in TWIN_BUTTONS)
			setActive(name, false);

		if(ShowPurchaseButton) {
			GameObject button = setActive(PurchaseButton, true);
			if(button != null) {
				initPurchaseButton(button);
			}
		}
		if(ShowTwinButton) {
			GameObject twin = setActive(TwinPurchaseButton, true);
			if(twin != null) {
				Transform purchase = UnityUtils.getTransform(twin, "Button Purchase");
				Transform bribe = UnityUtils.getTransform(twin, "Button Bribe");
				if(purchase != null) {
					initPurchaseButton(purchase.gameObject);
				}
				if(bribe != null) {
					updateBribeButton(bribe.gameObject);
					NGUIUtils.setClick(bribe.gameObject, OnBribeClick, true);
				}
			}
		}
	}

	// The caption takes the purchase label; the cost is shown by updatePurchaseButton.
	private void initPurchaseButton(GameObject button) {
		readTextColor(button);
		NGUIUtils.setLabel(button, "Label Header", PurchaseButtonLabel, PurchaseButtonLabelColor);
		updatePurchaseButton(button);
		NGUIUtils.setClick(button, OnPurchaseClick, true);
	}

	private GameObject setActive(string name, bool active) {
		Transform t = UnityUtils.getTransform(gameObject, name);
		if(t == null)
			return null;
		t.gameObject.SetActive(active);
		return t.gameObject;
	}

	private void readTextColor(GameObject button) {
		UILabel label = NGUIUtils.getWidget<UILabel>(button, "Label Header");
		if(label != null)
			m_textColor = label.color;
	}
}
}
