using UnityEngine;

/// <summary>
/// The menu of actions shown for a selected object. Actions are localization keys ("table:key").
/// </summary>
public class ContextMenuController : MonoBehaviour
{
	public const string ACTION_INFO = "ui:info";

	/// <summary>
	/// The actions offered, in button order; every object offers info.
	/// </summary>
	protected virtual string[] getOptions()
	{
		return new string[] { ACTION_INFO };
	}
}
