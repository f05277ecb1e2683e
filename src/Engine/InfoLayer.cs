using UnityEngine;
using UI;
using utils;

namespace Engine {
/// <summary>
/// Display layer of an info window: it creates the window prefab on the given NGUI layer, blurs
/// what lies behind it, and lets the subclass add the controller that fills the window. The
/// controller gets the title, description and info text and closes the window through this
/// layer.
/// </summary>
public abstract class InfoLayer : DisplayLayer {

	private string m_title;
	private string m_desc;
	private string m_info;
	private int m_layer;
	private GameObject m_target;
	private GameObject m_screen;
	private GameObject m_blurredBackBuffer;
	private InfoController m_controller;

	public InfoLayer(string title, string desc, string info, int layer, GameObject target) {
		m_title = title;
		m_desc = desc;
		m_info = info;
		m_layer = layer;
		m_target = target;
	}

	/// <summary>
	/// The window. It stays set after deinit, which destroys it at the end of the frame.
	/// </summary>
	public GameObject Screen {
		get { return m_screen; }
	}

	// The NGUI layer the window is drawn on.
	public int Layer {
		get { return m_layer; }
	}

	protected virtual string Title {
		get { return m_title; }
	}

	protected virtual string Desc {
		get { return m_desc; }
	}

	protected virtual string Info {
		get { return m_info; }
	}

	protected abstract InfoController getController(GameObject popup);

	public override void init() {
		base.init();
		m_screen = NGUIUtils.Create("UI/Game/Info", 1);
		UnityUtils.SetLayer(m_screen, m_layer);
		initBlurredBackground();

		m_controller = getController(m_screen);
		m_controller.Layer = this;
		m_controller.Title = Title;
		m_controller.Desc = Desc;
		m_controller.Info = Info;
		NGUIUtils.setTarget(m_screen, m_screen);
	}

	public override void deinit() {
		if(m_blurredBackBuffer != null) {
			BlurredBackBufferDeferred.Dispose(m_blurredBackBuffer);
			m_blurredBackBuffer = null;
		}
		if(m_screen != null)
			Object.Destroy(m_screen);
		m_controller = null;
		base.deinit();
	}

	private void initBlurredBackground() {
		m_blurredBackBuffer = BlurredBackBufferDeferred.Create(m_target);
		BlurredBackBufferDeferred blur = m_blurredBackBuffer.GetComponent<BlurredBackBufferDeferred>();
		blur.AddCamera(Camera.main);
		blur.AddCamera(AdditionalCameras);
		blur.ExcludeFromBlur(m_screen);
		blur.AddToDisabledList(DisabledObjects);
		blur.Parent = m_screen.transform;
		blur.Depth = 0;
		blur.Position = -180;
	}
}
}
