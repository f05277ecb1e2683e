/*
 * Wraps a popup as a DisplayLayer. The constructors record the message, type, result callback and
 * optional data, and init creates an NGUI alert prefab. init then adds a blurred back buffer
 * behind the popup, attaches a PopupController (or a subclass's type) configured from the layer's
 * public fields, and raises WindowCamera. Depending on the type, the controller's click delegates
 * are wired to private handlers. Each handler funnels into close, which disposes the blur, reports
 * an EResult together with the stored data, and removes the layer from LayerManager.Current.
 * deinit undoes the blur and camera changes.
 */
using UnityEngine;
using System;
using utils;
using UI;
namespace Engine {
public class PopupLayer : DisplayLayer {

	public enum EType {
		Ok,
		YesNo,
		Purchase,
		DestructiveYesNo,
		Exit,
	};

	public enum EResult {
		Ok,
		Yes,
		No,
		Three,
	};

	public GameObject Target;
	public string Header;
	public string Icon = null;
	public string Template = null;
	public string Model = null;
	public PopupController.onInsert Insert = null;
	public PopupController.onTextInput OnTextInput = null;
	public string InputStartText = null;
	public string ButtonSubtext = null;
	public bool HideNoButton = false; // Only used on YesNo popups.
	public bool AdditionalCamerasOnly = false; // Only apply AdditionalCameras to the Blurred Back Buffer
	public bool FlipDisplayObject = false;

	public int Depth = int.MaxValue;
	public float ZPos = float.MaxValue;
	public int DisplayObjectLayer = NGUIUtils.LAYER_FOREGROUND;
	public bool ShowIcons = true;
	/// <summary>
	/// The handler receives the button result and the data object passed to the constructor.
	/// </summary>
	public delegate void onResult(EResult result, object data);

	public onResult OnResult;
	public string[] ButtonLabels;
	protected GameObject m_blurredBackBuffer;
	protected string m_desc;
	protected EType m_type;
	protected object m_data;
	protected bool m_showInput;
	protected Camera m_windowCamera;
	protected float m_origCamDepth;
	protected PopupController m_controller;

	/// <summary>
	/// This is the only constructor that sets m_showInput; the others leave the text input hidden.
	/// </summary>
	public PopupLayer(string desc, EType type, onResult result, object data, bool showInput) {
		m_desc = desc;
		m_type = convertType(type);
		OnResult = result;
		m_data = data;
		m_showInput = showInput;
	}

	public PopupLayer(string desc, EType type, onResult result, object data = null) {
		m_desc = desc;
		m_type = convertType(type);
		OnResult = result;
		m_data = data;
	}

	/// <summary>
	/// A popup whose answer needs no data.
	/// </summary>
	public PopupLayer(string desc, EType type, onResult result) : this(desc, type, result, null) {
	}

	public PopupLayer(string desc, EType type = EType.Ok) {
		m_desc = desc;
		m_type = convertType(type);
	}

	//Setup//////////////////////////
	public override void init() {
		base.init();
		GameObject popup;
		// Any display content selects AlertItem. Only that prefab gets the text input set up.
		if(Icon != null || Template != null || Model != null || Insert != null) {
			popup = NGUIUtils.Create("UI/Game/AlertItem", 1);
			initInputText(popup, m_showInput);
		} else {
			popup = NGUIUtils.Create("UI/Game/Alert", 1);
		}
		// Exit popups go on the navigation UI layer when a MetaMapInstance exists; all others go
		// on the foreground.
		if(m_type == EType.Exit && MetaMapInstance.Instance != null) {
			popup.layer = NGUIUtils.LAYER_NAVIGATION_UI;
		} else {
			popup.layer = NGUIUtils.LAYER_FOREGROUND;
		}
		// The blur excludes the popup and is parented to it, so the popup must already exist.
		initBlurredBackground(popup);
		initPopupController(popup);
		initCamera(popup);
	}

	public string getCurrentInput() {
		// Returns null when the prefab has no Chat Input child or it has no UIInput.
		Transform trans = UnityUtils.getTransform(m_controller.gameObject, "Chat Input");
		if(trans == null) {
			return null;
		}
		UIInput input = trans.GetComponent<UIInput>();
		if (input == null)
		{
			return null;
		}
		return input.value;
	}

	protected void initInputText(GameObject popup, bool active) {
		Transform textInputTrans = UnityUtils.getTransform(popup, "Chat Input");
		textInputTrans.gameObject.SetActive(active);
		if(!active) {
			return;
		}
		UIInput inputComp = textInputTrans.GetComponent<UIInput>();
		// The message label is hidden so the input takes its place. Submitting passes the current
		// text to OnTextInput.
		inputComp.value = InputStartText;
		Transform messageTrans = UnityUtils.getTransform(popup, "Message");
		messageTrans.gameObject.SetActive(false);
		if(OnTextInput != null) {
			EventDelegate.Add(inputComp.onSubmit, delegate() {
					OnTextInput(inputComp.value);
				});
		}
	}

	protected void initBlurredBackground(GameObject popup) {
        // The blur renders the main camera unless AdditionalCamerasOnly is set, plus
        // AdditionalCameras. It disables the NavigationOverlay and DisabledObjects, and sits at
        // depth 0, position -180 under the popup.
        m_blurredBackBuffer = BlurredBackBufferDeferred.Create(Target);
        BlurredBackBufferDeferred blur = m_blurredBackBuffer.GetComponent<BlurredBackBufferDeferred>();
		blur.UseShared = false;
        GameObject navigationOverlay = GameObject.Find("NavigationOverlay");
        if (navigationOverlay != null)
        {
            blur.AddToDisabledList(navigationOverlay);
        }
		if (!AdditionalCamerasOnly) {
			blur.AddCamera(Camera.main);
		}
		blur.AddCamera(AdditionalCameras);
        blur.ExcludeFromBlur(popup);
        foreach (GameObject obj in DisabledObjects)
        {
            blur.AddToDisabledList(obj);
        }
		blur.Parent = popup.transform;
		blur.Depth = 0;
        blur.Position = -180;
	}

	protected virtual void initPopupController(GameObject popup) {
		// Unity defers Start to a later frame, so every field assigned below is already set when
		// the controller builds its UI.
		m_controller = (PopupController) popup.AddComponent(ControllerType);
		m_controller.Desc = m_desc;
		m_controller.HideNoButton = HideNoButton;
		m_controller.initFromLayer(this);
		m_controller.Template = Template;
		m_controller.Icon = Icon;
		m_controller.Model = Model;
		m_controller.Insert = Insert;
		m_controller.OnTextInput = OnTextInput;
		m_controller.ButtonSubtext = ButtonSubtext;
		m_controller.DisplayObjectLayer = DisplayObjectLayer;
		m_controller.FlipDisplayObject = FlipDisplayObject;

		initController(m_controller);
		// MaxValue means keep the prefab's panel depth or z position.
		if(Depth != int.MaxValue) {
			UIPanel panel = popup.GetComponent<UIPanel>();
			panel.depth = Depth;
		}

		if(ZPos != float.MaxValue) {
			Vector3 scale = popup.transform.localPosition;
			scale.z = ZPos;
			popup.transform.localPosition = scale;
		}
		
		// Ok sets only OnOk, giving one button, and Purchase sets OnThree, giving three buttons.
		// The rest get two. Using += keeps any delegates already attached.
		if(m_type == EType.Ok) {
			m_controller.OnOk += onPopupOk;
		} else if(m_type == EType.Purchase) {
			m_controller.OnYes += onPopupYes;
			m_controller.OnNo += onPopupNo;
			m_controller.OnThree += onPopupThree;
		} else if(m_type == EType.DestructiveYesNo) {
			m_controller.OnYes += onPopupNo;
			m_controller.OnNo += onPopupYes;
			m_controller.ButtonLabels = new string[]{Localizer.lookup("ui", "yes", null),Localizer.lookup("ui", "no", null)};
		} else {
			m_controller.OnYes += onPopupYes;
			m_controller.OnNo += onPopupNo;
		}
	}

	protected void initCamera(GameObject popup) {
		NGUIUtils.setTarget(popup, popup);
		GameObject windowCamera = GameObject.Find("WindowCamera");
		if(windowCamera != null) {
			m_windowCamera = windowCamera.GetComponent<Camera>();
			// The original depth is saved for deinitCamera to restore.
			m_origCamDepth = m_windowCamera.depth;
			m_windowCamera.depth = 2;
		}
	}

	protected void deinitCamera() {
		GameObject windowCamera = GameObject.Find("WindowCamera");
		if(windowCamera != null) {
			m_windowCamera = windowCamera.GetComponent<Camera>();
			m_windowCamera.depth = m_origCamDepth;
		}
	}

	public override void deinit() {
		// Also runs after close, which is why the back-buffer removal is guarded.
		removeBackBuffer();
		deinitCamera();
		m_controller = null;
		base.deinit();
	}

	protected virtual Type ControllerType {
		get { return typeof(PopupController); }
	}

	protected virtual void initController(PopupController popupController) {
		if(Header != null)
			popupController.HeaderText = Header;
		popupController.ButtonLabels = ButtonLabels;
		popupController.Type = m_type;
		popupController.ShowIcons = ShowIcons;
	}

	//Events/////////////////////////
	protected void onPopupOk() {
		close(EResult.Ok);
	}

	private void onPopupYes() {
		close(EResult.Yes);
	}

	private void onPopupNo() {
		close(EResult.No);
	}

	private void onPopupThree() {
		close(EResult.Three);
	}

	private void close(EResult result) {
		removeBackBuffer();
		// The blur is removed before the result handler runs, then the layer is removed.
		if (OnResult != null) {
			OnResult(result, m_data);
		}
		m_controller = null;
		LayerManager.Current.removeLayer(this);
	}
	
	private void removeBackBuffer() {
		// The null check makes repeated calls from close and deinit harmless.
		if(m_blurredBackBuffer != null) {
			BlurredBackBufferDeferred.Dispose(m_blurredBackBuffer);
			m_blurredBackBuffer = null;
		}
	}

	private EType convertType(EType type) {
		// DestructiveYesNo becomes YesNo, and all other types pass through unchanged.
		if(type == EType.DestructiveYesNo)
			type = EType.YesNo;
		return type;
	}
	
}

}
