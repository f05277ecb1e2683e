using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using settings;
using utils;
using world;
using world.ui;

/// <summary>
/// The menu of actions shown for a selected object. Actions are localization keys ("table:key").
/// One menu is open at a time; Create opens one and closes the one before.
/// </summary>
public class ContextMenuController : MonoBehaviour
{
	public const string ACTION_INFO = "ui:info";
	public const string ACTION_MOVE = "ui:move";
	public const string ACTION_SELL = "ui:sell";
	private const string MENU = "UI/Game/ContextMenu";

	private static ContextMenuController s_open = null;

	private GameObject m_target;
	protected bool m_closing = false;
	private ObjectTemplate m_template;
	private GameObject m_menu;
	private Dictionary<string, GameObject> m_buttons = new Dictionary<string, GameObject>();
	private ProcessManager.Callback m_onBackFurther;

	/// <summary>
	/// The object the menu is for; null for a menu of no object (the wall painting).
	/// </summary>
	protected GameObject Target
	{
		get { return m_target; }
	}

	/// <summary>
	/// The template of the object the menu is for (for walls, the wall type chosen).
	/// </summary>
	protected ObjectTemplate Template
	{
		get { return m_template; }
		set { m_template = value; }
	}

	/// <summary>
	/// Whether the open menu is of that type.
	/// </summary>
	public static bool isMenuOpen(Type type)
	{
		return s_open != null && !s_open.m_closing && type.IsInstanceOfType(s_open);
	}

	/// <summary>
	/// Opens a menu of that type (a ContextMenuController) for target, closing the one before.
	/// </summary>
	public static void Create(GameObject target, ObjectTemplate template, Type type)
	{
		if (s_open != null)
		{
			s_open.close();
		}
		GameObject obj = new GameObject(type.Name);
		ContextMenuController menu = (ContextMenuController)obj.AddComponent(type);
		menu.m_target = target;
		menu.m_template = template;
		s_open = menu;
	}

	/// <summary>
	/// Flashes the object in the selection colour (color, or the default one when null): once,
	/// with singlePing, or until the selection ends. Effects are left alone unless doNotFilter.
	/// </summary>
	public static void FlashSelect(GameObject obj, Color? color, bool singlePing, bool doNotFilter)
	{
		SelectionRenderer renderer = NGUITools.AddMissingComponent<SelectionRenderer>(obj);
		renderer.SinglePing = singlePing;
		renderer.DoNotFilter = doNotFilter;
		if (color.HasValue)
		{
			renderer.SetColor(color.Value);
		}
		renderer.FadeIn();
	}

	/// <summary>
	/// Builds the menu: the title and a button for each action, and takes the back button.
	/// </summary>
	protected virtual void Start()
	{
		m_menu = NGUIUtils.Create(MENU, NGUIUtils.ANCHOR_DYNAMIC);
		addActions();
		updateTitle();
		UIGrid grid = m_menu.GetComponentInChildren<UIGrid>();
		if (grid != null)
		{
			grid.Reposition();
		}
		m_onBackFurther = ProcessManager.setOnBack(onBack);
		if (m_target != null)
		{
			FlashSelect(m_target, null, true, false);
		}
	}

	protected virtual void Update()
	{
	}

	protected virtual void OnDestroy()
	{
		m_closing = true;
		if (s_open == this)
		{
			s_open = null;
		}
		ProcessManager.setOnBack(m_onBackFurther);
		m_onBackFurther = null;
		if (m_menu != null)
		{
			Destroy(m_menu);
			m_menu = null;
		}
		m_buttons.Clear();
	}

	/// <summary>
	/// The actions offered, in button order; every object offers info.
	/// </summary>
	protected virtual string[] getOptions()
	{
		return new string[] { ACTION_INFO };
	}

	/// <summary>
	/// The button's text: the action's localized text.
	/// </summary>
	protected virtual string getLabel(string action)
	{
		return Localizer.lookup(action);
	}

	/// <summary>
	/// The button's icon, or null for none.
	/// </summary>
	protected virtual string getSprite(string name)
	{
		switch (name)
		{
			case ACTION_INFO: return "ic_Info";
			case ACTION_MOVE: return "ic_Move";
			case ACTION_SELL: return "ic_Sell";
		}
		return null;
	}

	/// <summary>
	/// The price shown on the button, or null for an action that costs nothing.
	/// </summary>
	protected virtual string getCost(string action)
	{
		return null;
	}

	/// <summary>
	/// Whether the action gets the button with a price (an instant finish).
	/// </summary>
	protected virtual bool UseBypassButton(string action)
	{
		return false;
	}

	/// <summary>
	/// With toggles, the buttons work as one group: the chosen one stays marked.
	/// </summary>
	protected virtual bool EnableToggle
	{
		get { return false; }
	}

	/// <summary>
	/// The action the back button takes; with none, back closes the menu.
	/// </summary>
	protected virtual string BackAction
	{
		get { return null; }
	}

	/// <summary>
	/// Closes the menu; it is gone at the end of the frame.
	/// </summary>
	protected void close()
	{
		if (m_closing)
		{
			return;
		}
		m_closing = true;
		Destroy(gameObject);
	}

	/// <summary>
	/// A button for each action of getOptions, made from the menu's button ("Button", or
	/// "Button Bypass" for one with a price), named after the action.
	/// </summary>
	protected virtual void addActions()
	{
		Transform plain = UnityUtils.getTransform(m_menu, "Button");
		Transform bypass = UnityUtils.getTransform(m_menu, "Button Bypass");
		foreach (string action in getOptions())
		{
			Transform template = UseBypassButton(action) && bypass != null ? bypass : plain;
			GameObject button = NGUITools.AddChild(template.parent.gameObject, template.gameObject);
			button.name = action;
			button.SetActive(true);
			NGUIUtils.setLabel(button, "Label", getLabel(action));

			UISprite icon = NGUIUtils.getWidget<UISprite>(button, "Icon");
			string sprite = getSprite(action);
			if (icon != null)
			{
				icon.spriteName = sprite;
				icon.gameObject.SetActive(sprite != null);
			}

			string cost = getCost(action);
			if (cost != null)
			{
				NGUIUtils.setLabel(button, "Label Cost", cost);
			}

			if (EnableToggle)
			{
				UIToggle toggle = NGUITools.AddMissingComponent<UIToggle>(button);
				toggle.group = GetInstanceID();
			}

			string clicked = action;
			NGUIUtils.setClick(button, delegate() { onClick(clicked); });
			m_buttons[action] = button;
		}
		plain.gameObject.SetActive(false);
		if (bypass != null)
		{
			bypass.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The button of an action.
	/// </summary>
	protected GameObject getButton(string action)
	{
		GameObject button;
		return m_buttons.TryGetValue(action, out button) ? button : null;
	}

	/// <summary>
	/// The menu's title: the object's name.
	/// </summary>
	protected virtual string Title
	{
		get { return m_template != null ? m_template.Name : string.Empty; }
	}

	protected void updateTitle()
	{
		if (m_menu != null)
		{
			NGUIUtils.setLabel(m_menu, "Label Title", Title);
		}
	}

	/// <summary>
	/// The 3D icons on the menu's buttons (the resources' models).
	/// </summary>
	protected List<Transform> GetAll3DIcons()
	{
		List<Transform> icons = new List<Transform>();
		if (m_menu != null)
		{
			UnityUtils.getTransforms(m_menu, "Icon3D", icons);
		}
		return icons;
	}

	private void onClick(string action)
	{
		if (m_closing)
		{
			return;
		}
		// An action that is done with the menu closes it.
		if (!handleClick(action))
		{
			close();
		}
	}

	private void onBack(object data)
	{
		if (BackAction != null)
		{
			onClick(BackAction);
		}
		else
		{
			close();
		}
	}

	/// <summary>
	/// The actions every menu knows: info opens the template's info, move picks the object up to
	/// be put down elsewhere, sell asks first. True keeps the menu open.
	/// </summary>
	protected virtual bool handleClick(string action)
	{
		if (action == ACTION_INFO && m_template != null)
		{
			ObjectTemplateInfoLayer layer = new ObjectTemplateInfoLayer(m_template, false, null, NGUIUtils.LAYER_UI, m_target);
			layer.AdditionalCameras.Add(NGUIUtils.UiCam);
			LayerManager.Current.addLayer(layer);
			return true;
		}
		if (action == ACTION_MOVE && m_target != null)
		{
			LayerManager.Current.addLayer(new ObjectPlaced(m_target, m_target.transform.position, Vector2.zero, true));
			return false;
		}
		if (action == ACTION_SELL && m_target != null && m_template != null)
		{
			PopupLayer popup = new PopupLayer(Localizer.lookup("notices", "sellQuery", Localizer.sub("name", m_template.Name)),
				PopupLayer.EType.YesNo, onSellQuery, m_target);
			popup.AdditionalCameras.Add(NGUIUtils.UiCam);
			LayerManager.Current.addLayer(popup);
			return false;
		}
		return false;
	}

	/// <summary>
	/// A sold object gives back the share Settings.SellPercent of its cost and is removed, on the
	/// server too.
	/// </summary>
	private static void onSellQuery(PopupLayer.EResult result, object data)
	{
		GameObject target = data as GameObject;
		if (result != PopupLayer.EResult.Yes || target == null)
		{
			return;
		}
		StoredDataModule stored = target.GetComponent<StoredDataModule>();
		ObjectTemplate template = stored != null ? ObjectTemplate.getTemplate(stored.Template) : null;
		if (template != null)
		{
			int[] cost = template.Cost();
			int[] refund = new int[cost.Length];
			for (int i = 0; i < cost.Length; ++i)
			{
				refund[i] = Mathf.FloorToInt(cost[i] * Settings.SellPercent);
			}
			Player.getPlayer(UserSerialization.ELocation.Home).refund(refund);
		}
		rpc.World.sell(ObjectManager.instance.getGameId(target.GetInstanceID()), Player.getPlayer(UserSerialization.ELocation.Home).resources());
		ObjectManager.instance.destroy(target, false);
		UserSerialization.save();
	}
}
