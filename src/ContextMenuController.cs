using System;
using UnityEngine;

/// <summary>
/// The menu of actions shown for a selected object. Actions are localization keys ("table:key").
/// One menu is open at a time; Create opens one and closes the one before.
/// </summary>
public partial class ContextMenuController : MonoBehaviour
{
	public const string ACTION_INFO = "ui:info";
	public const string ACTION_MOVE = "ui:move";
	public const string ACTION_SELL = "ui:sell";

	private static ContextMenuController s_open = null;

	private GameObject m_target;
	protected bool m_closing = false;

	/// <summary>
	/// The object the menu is for; null for a menu of no object (the wall painting).
	/// </summary>
	protected GameObject Target
	{
		get { return m_target; }
	}

	/// <summary>
	/// Whether the open menu is of that type.
	/// </summary>
	public static bool isMenuOpen(Type type)
	{
		return s_open != null && !s_open.m_closing && type.IsInstanceOfType(s_open);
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
}
