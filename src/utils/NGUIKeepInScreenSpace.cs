/*
 * Nudges an NGUI widget back inside the visible screen each time its component is enabled. The
 * screen size is converted to UIRoot units, then the widget's bounds relative to the UI camera are
 * tested against each edge with padding. For an edge that overflows, its local x or y is set to
 * the negative overflow.
 */
using System;
using UnityEngine;

namespace utils
{
	public class NGUIKeepInScreenSpace : MonoBehaviour
	{
		public float PaddingX = 10f;
		public float PaddingY = 10f;

		public void OnEnable()
		{
			keepInScreenSpace();
		}

		public void keepInScreenSpace()
		{
			UIRoot uiRoot = UnityEngine.Object.FindObjectOfType<UIRoot>();
			UICamera uiCamera = uiRoot.GetComponentInChildren<UICamera>();
			// Converts real screen pixels into UIRoot virtual units, so screen and widget bounds
			// share one scale.
			float scale = (float)uiRoot.activeHeight / (float)Screen.height;
			float screenWidth = Mathf.Ceil((float)Screen.width * scale);
			float screenHeight = Mathf.Ceil((float)Screen.height * scale);
			Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(uiCamera.transform, base.gameObject.transform);
			// The bounds are measured once, so every edge test below uses the original position.
			// For example, with activeHeight 540 and a 1920×1080 screen, the scale is 0.5 and the
			// half width is 480, so max.x 500 with padding 10 gives 30 and x becomes -30.
			float overflow = this.PaddingX + bounds.max.x - screenWidth * 0.5f;
			if (overflow > 0f)
			{
				Vector3 localPosition = base.gameObject.transform.localPosition;
				localPosition.x = -overflow;
				base.gameObject.transform.localPosition = localPosition;
			}
			// Runs after the right-edge test, so when both horizontal edges overflow, the left
			// result wins.
			overflow = bounds.min.x - this.PaddingX + screenWidth * 0.5f;
			if (overflow < 0f)
			{
				Vector3 leftPosition = base.gameObject.transform.localPosition;
				leftPosition.x = -overflow;
				base.gameObject.transform.localPosition = leftPosition;
			}
			// Runs before the top test, so when both vertical edges overflow, the top result wins.
			overflow = bounds.min.y - this.PaddingY + screenHeight * 0.5f;
			if (overflow < 0f)
			{
				Vector3 bottomPosition = base.gameObject.transform.localPosition;
				bottomPosition.y = -overflow;
				base.gameObject.transform.localPosition = bottomPosition;
			}
			overflow = this.PaddingY + bounds.max.y - screenHeight * 0.5f;
			if (overflow > 0f)
			{
				Vector3 topPosition = base.gameObject.transform.localPosition;
				topPosition.y = -overflow;
				base.gameObject.transform.localPosition = topPosition;
			}
		}
	}
}
