using UnityEngine;

namespace utils
{
	/// <summary>
	/// The label, click and badge helpers of NGUIUtils, and CommandShipModule's ship, in the form
	/// the callers use them: `gameObject.setLabel(...)`. NGUIUtils is a behaviour and
	/// CommandShipModule a module, so they cannot be declared there.
	/// </summary>
	public static class GameObjectExtensions
	{
		public static void setLabel(this GameObject parent, string name, string txt)
		{
			NGUIUtils.setLabel(parent, name, txt);
		}

		public static void setLabel(this GameObject parent, string name, string txt, Color color)
		{
			NGUIUtils.setLabel(parent, name, txt, color);
		}

		public static void setClick(this GameObject parent, string name, EventDelegate.Callback func)
		{
			NGUIUtils.setClick(parent, name, func);
		}

		public static void setClick(this GameObject parent, string name, EventDelegate.Callback func, bool add)
		{
			NGUIUtils.setClick(parent, name, func, add);
		}

		public static void setClick(this GameObject parent, EventDelegate.Callback func, bool add)
		{
			NGUIUtils.setClick(parent, func, add);
		}

		public static void setEnabled(this GameObject parent, string name, bool enabled)
		{
			NGUIUtils.setEnabled(parent, name, enabled);
		}

		public static Transform getTransform(this Transform parent, string name)
		{
			return UnityUtils.getTransform(parent.gameObject, name);
		}

		public static void getTransforms(this Transform parent, string name, System.Collections.Generic.List<Transform> list)
		{
			UnityUtils.getTransforms(parent.gameObject, name, list);
		}

		public static void SetBadge(this GameObject parent, string badge, int count)
		{
			NGUIUtils.SetBadge(parent, badge, count);
		}

		public static void SetBadge(this GameObject parent, string badge, string text)
		{
			NGUIUtils.SetBadge(parent, badge, text);
		}

		/// <summary>
		/// The tutorial's highlight that points the player at a button: the button highlight, put
		/// on the button at its centre. The caller destroys it when it is done with it.
		/// </summary>
		public static GameObject highlightButton(this GameObject button)
		{
			GameObject highlight = UnityUtils.createUIObject("UI/Game/ButtonHighlight");
			highlight.transform.parent = button.transform;
			highlight.transform.localPosition = Vector3.zero;
			highlight.transform.localScale = Vector3.one;
			return highlight;
		}

		public static void addShipToObject(this GameObject obj, settings.ObjectTemplate template)
		{
			units.CommandShipModule.addShipToObject(obj, template);
		}
	}
}
