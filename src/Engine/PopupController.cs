/*
 * Builds and runs a modal popup on a Unity/NGUI prefab. Start reads the public fields that
 * PopupLayer fills in, writes the message and header, and shows the one-, two- or three-button
 * group based on which click delegates are set. It then fills in an optional 3D display object, a
 * sprite icon or inserted content, and takes over the back action through ProcessManager. A click
 * only acts once the settings-driven click timeout that Update counts down has expired. The click
 * then restores the previous back handler, runs the delegate and destroys the popup. Exit popups
 * park the global tutorial object and hand it back on click or destroy.
 */
using UnityEngine;
using utils;

namespace Engine {
public class PopupController : MonoBehaviour {

	//Setup//////////////////////////
	public bool ShowIcons = true;
	public int DisplayObjectLayer = NGUIUtils.LAYER_FOREGROUND;
	/// <summary>
	/// Start checks which delegates are non-null: OnOk picks the single button, OnThree picks three
	/// buttons, and anything else gets two.
	/// </summary>
	public delegate void onClicked();
	public onClicked OnOk;
	public onClicked OnYes;
	public onClicked OnNo;
	public onClicked OnThree;
	public bool HideNoButton = false; // Only used on YesNo popups
	public string Desc;
	public string HeaderText;
	public string Template = null;
	public string Icon = null;
	public string Model = null;
	public string ButtonSubtext = null;
	public delegate void onInsert(Transform trans);
	public onInsert Insert = null;
	public delegate void onTextInput(string inputText);
	public onTextInput OnTextInput = null;
	public PopupLayer.EType Type;
	public bool FlipDisplayObject = false;
	public string[] ButtonLabels;
	/// <summary>
	/// Holds NGUIUtils.TUTORIAL_SINGULAR while an Exit popup is open, so restoreUI can put it back.
	/// </summary>
	private GameObject m_TUTORIAL_SINGULAR;
	/// <summary>
	/// PopupLayer calls this after Desc and HideNoButton are copied, but before Template, Icon,
	/// Model and the rest are set. The base version does nothing.
	/// </summary>
	public virtual void initFromLayer(PopupLayer layer) {
	}
	protected virtual void Start() {
		UIPanel panel = gameObject.GetComponent<UIPanel>();
		panel.SetAnchor(NGUIUtils.UiCam.transform);
		useGUILayout = false;
		// Clicks are ignored until Update has counted this delay down to zero or below.
		m_clickTimeout = settings.ClientSettings.PopupButtonBlockDelay;
		setDesc();
		// Only null gets the localized default. An empty header stays empty.
		if(HeaderText == null)
			HeaderText = Localizer.lookup("ui", "genericPopupHeader", null);
		Transform labelCapacity = UnityUtils.getTransform(gameObject, "Label Capacity");
		if(labelCapacity != null) {
			if(!string.IsNullOrEmpty(ButtonSubtext)) {
				labelCapacity.gameObject.SetActive(true);
				NGUIUtils.setLabel(gameObject, "Label Capacity", ButtonSubtext);
			} else {
				labelCapacity.gameObject.SetActive(false);
			}
		}
		NGUIUtils.setLabel(gameObject, "Label Header", HeaderText);

		Transform oneButtonTrans = UnityUtils.getTransform(gameObject, "1Button");
		Transform twoButtonTrans = UnityUtils.getTransform(gameObject, "2Buttons");
		Transform threeButtonTrans = UnityUtils.getTransform(gameObject, "3Buttons");
		// All three groups start hidden and exactly one is enabled, with OnOk taking precedence
		// over OnThree.
		oneButtonTrans.gameObject.SetActive(false);
		twoButtonTrans.gameObject.SetActive(false);
		threeButtonTrans.gameObject.SetActive(false);
		if(OnOk != null) {
			oneButtonTrans.gameObject.SetActive(true);
			NGUIUtils.setLabel(oneButtonTrans.gameObject, "Button01", getOneButtonButtonLabel(0));
		} else if(OnThree != null) {
			threeButtonTrans.gameObject.SetActive(true);
			NGUIUtils.setLabel(threeButtonTrans.gameObject, "Button01", getThreeButtonButtonLabel(0));
			NGUIUtils.setLabel(threeButtonTrans.gameObject, "Button02", getThreeButtonButtonLabel(1));
			NGUIUtils.setLabel(threeButtonTrans.gameObject, "Button03", getThreeButtonButtonLabel(2));
		} else {
			twoButtonTrans.gameObject.SetActive(true);
			NGUIUtils.setLabel(twoButtonTrans.gameObject, "Button01", getTwoButtonButtonLabel(0));
			NGUIUtils.setLabel(twoButtonTrans.gameObject, "Button02", getTwoButtonButtonLabel(1));
			if(HideNoButton) { // The YesNo popup can be a template for a popup that just asks if you are ready... in which case we dont need a no button.
				// Button01 carries index 0, which is the "no" label unless ButtonLabels overrides
				// it.
				Transform t = UnityUtils.getTransform(twoButtonTrans.gameObject, "Button01");
				UIButton b = t.GetComponent<UIButton>();
				b.isEnabled = false;
			}

			// With DestructiveYesNo the confirm icon goes on child 0; otherwise child 0 gets the
			// cancel icon and child 1 the confirm icon.
			if(ShowIcons || Type == PopupLayer.EType.DestructiveYesNo || Type == PopupLayer.EType.Exit) {
				if(Type == PopupLayer.EType.DestructiveYesNo) {
					setButtonIcon(twoButtonTrans, 0, "ic_Confirm");
					setButtonIcon(twoButtonTrans, 1, "ic_Cancel");
				} else {
					setButtonIcon(twoButtonTrans, 0, "ic_Cancel");
					setButtonIcon(twoButtonTrans, 1, "ic_Confirm");
				}
			}
		}

		// Template wins over Model, and both win over Icon, which wins over Insert. A template
		// scales by its DisplayScale, while a bare model uses 30.
		if(Template != null || Model != null) {
			Transform container = UnityUtils.getTransform(gameObject, "Container");
			float scale = 1.0f;
			GameObject obj = null;
			if(Template != null) {
				settings.ObjectTemplate template = settings.ObjectTemplate.getTemplate(Template);
				obj = UnityUtils.createDisplayObject(container, template.Template, scale * template.DisplayScale);
			} else {
				obj = UnityUtils.createDisplayObject(container, Model, scale * 30);
			}
			UnityUtils.SetLayer(obj, DisplayObjectLayer);
			obj.transform.position = Vector3.zero;
			obj.transform.rotation = Quaternion.identity;
			// The world position and rotation are reset first, then the object is placed relative
			// to Container. It faces 180 degrees about Y unless FlipDisplayObject is set.
			obj.transform.localPosition = new Vector3(-280, 50, -200);
			obj.transform.localRotation = Quaternion.Euler(0, FlipDisplayObject ? 0 : 180, 0);
			if(Model != null && Model.Contains("UIPowerCell")) { // HACK
				UnityUtils.doHardCodedBSToPowerCellIcon(obj.transform);
				obj.transform.localScale = Vector3.one * 100;
			}
		} else if(Icon != null) {
			Transform iconTransform = UnityUtils.getTransform(gameObject, "Icon");
			UISprite iconSprite = iconTransform.GetComponent<UISprite>();
			iconSprite.spriteName = Icon;
			iconTransform.gameObject.SetActive(true);
		} else if(Insert != null ) {
			Transform iconTransform = UnityUtils.getTransform(gameObject, "Icon");
			UISprite iconSprite = iconTransform.GetComponent<UISprite>();
			// The Icon sprite is hidden so that only what the Insert callback adds under this
			// transform shows.
			iconSprite.enabled = false;
			Insert(iconTransform);
			iconTransform.gameObject.SetActive(true);
		}

		if(Type == PopupLayer.EType.Exit) {
			if(NGUIUtils.TUTORIAL_SINGULAR != null) {
				// The global is cleared while the popup is open, and restoreUI puts it back.
				m_TUTORIAL_SINGULAR = NGUIUtils.TUTORIAL_SINGULAR;
				NGUIUtils.TUTORIAL_SINGULAR = null;
			}
		}

		// setOnBack returns the handler it replaced, which executeCallback reinstalls.
		m_onBackFurther = ProcessManager.setOnBack(onBackButton);
	}
	
	private void setButtonIcon(Transform parent, int index, string icon) {
		// Picks the button by child order, not by name.
		Transform t = parent.GetChild(index);
		Transform iconT = UnityUtils.getTransform(t.gameObject, "Sprite Icon");
		UISprite iconSprite = iconT.GetComponent<UISprite>();
		iconSprite.spriteName = icon;
	}

	private void onBackButton(object data) {
		// OnOk runs if set. YesNo maps back to OnNo, while DestructiveYesNo and Exit map it to
		// OnYes. Other types ignore back.
		if(OnOk != null) {
			OnButton01Clicked();
		} else if(Type == PopupLayer.EType.YesNo) { // When the popup -does- have buttons, we want it to behave
			OnButton02Clicked(); // like a confirmation type popup, so we do this.
		} else if(Type == PopupLayer.EType.DestructiveYesNo) { // When the popup -does- have buttons, we want it to behave
			OnButton03Clicked(); // like a confirmation type popup, so we do this.
		} else if(Type == PopupLayer.EType.Exit) { // When the popup -does- have buttons, we want it to behave
			OnButton03Clicked(); // like a confirmation type popup, so we do this.
		}
	}

	protected virtual void OnDestroy() {
		// Covers a popup destroyed without any click; restoreUI is harmless to repeat.
		restoreUI();
	}

	protected virtual string getOneButtonButtonLabel(int index) {
		if(ButtonLabels != null && ButtonLabels.Length > index)
			return ButtonLabels[index];

		string ok = Localizer.lookup("ui:ok", null);
		// A lookup that returns its own key or null counts as missing, and the label becomes "OK".
		if(ok == "ui:ok" || ok == null)
			ok = "OK";
		return ok;
	}

	protected virtual string getTwoButtonButtonLabel(int index) {
		if(ButtonLabels != null && ButtonLabels.Length > index)
			return ButtonLabels[index];

		// These defaults apply only when ButtonLabels has no entry at this index; for example, a
		// one-element array overrides index 0 only.
		if(index == 0)
			return Localizer.lookup("ui", "no", null);
		else
			return Localizer.lookup("ui", "yes", null);
	}

	protected virtual string getThreeButtonButtonLabel(int index) {
		if(ButtonLabels != null && ButtonLabels.Length > index)
			return ButtonLabels[index];

		if(index == 0)
			return Localizer.lookup("ui", "no", null);
		else if(index == 1)
			return Localizer.lookup("ui", "yes", null);
		else
			return Localizer.lookup("ui", "loadout_buyAndEquip", null);
	}

	protected void setDesc() {
		Transform labelMessage = UnityUtils.getTransform(gameObject, "Message");
		UILabel labelMessageLabel = labelMessage.GetComponent<UILabel>();
		labelMessageLabel.text = Desc;
	}
	
	//Update/////////////////////////
	protected virtual void Update() {
		float dt = Time.deltaTime;
		// A zero delta, for example while the time scale is 0, clears the block at once so clicks
		// still work.
		if(dt == 0) {
			m_clickTimeout = 0;
		} else {
			m_clickTimeout -= dt;
		}

	}
	//Events/////////////////////////
	private float m_clickTimeout;
	private ProcessManager.Callback m_onBackFurther;
	/// <summary>
	/// Button01 invokes OnOk, Button02 OnNo, Button03 OnYes and Button04 OnThree.
	/// </summary>
	private void OnButton01Clicked() {
		executeCallback(OnOk);
	}

	protected void OnButton02Clicked() {
		executeCallback(OnNo);
	}

	private void OnButton03Clicked() {
		executeCallback(OnYes);
	}

	private void OnButton04Clicked() {
		executeCallback(OnThree);
	}

	private void executeCallback(onClicked clicked) {
		// While the timeout is still positive the click is dropped entirely. The back handler is
		// restored before the delegate runs and the popup is destroyed after it.
		if(m_clickTimeout <= 0) {
			ProcessManager.setOnBack(m_onBackFurther);
			m_onBackFurther = null;

			restoreUI();
			clicked();
			close();
		}
	}

	//Close//////////////////////////
	private void close() {
		Destroy(gameObject);
	}

	private void restoreUI() {
		if(Type == PopupLayer.EType.Exit) {
			// Clearing the field afterwards makes a second call, such as from OnDestroy, do
			// nothing.
			if(m_TUTORIAL_SINGULAR != null) {
				NGUIUtils.TUTORIAL_SINGULAR = m_TUTORIAL_SINGULAR;
				m_TUTORIAL_SINGULAR = null;
			}
		}
	}

}

}
