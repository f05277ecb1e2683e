// Stand-in for the NGUI UI library: NGUIMath, the widget bounds and interpolation.
using UnityEngine;

public static class NGUIMath
{
	public static float Lerp(float from, float to, float factor)
	{
		return from * (1f - factor) + to * factor;
	}

	// The box around the active widgets at and under content, in relativeTo's space. As in NGUI, a
	// clipped panel under content counts as its clip area and what it holds is not looked at; a disabled
	// panel hides what it holds. An empty box at the origin when there is no widget.
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		if (content == null || relativeTo == null)
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}
		Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		bool found = false;
		Collect(relativeTo, content, true, ref min, ref max, ref found);
		if (!found)
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}
		Bounds b = new Bounds(min, Vector3.zero);
		b.Encapsulate(max);
		return b;
	}

	static void Collect(Transform relativeTo, Transform content, bool isRoot, ref Vector3 min, ref Vector3 max, ref bool found)
	{
		if (!NGUITools.GetActive(content.gameObject))
		{
			return;
		}
		UIPanel[] panels = isRoot ? new UIPanel[0] : content.GetComponents<UIPanel>();
		if (panels.Length > 0)
		{
			if (!panels[0].enabled)
			{
				return;
			}
			if (panels[0].clipping != UIDrawCall.Clipping.None)
			{
				Include(relativeTo, panels[0].worldCorners, ref min, ref max, ref found);
				return;
			}
		}
		UIWidget[] widgets = content.GetComponents<UIWidget>();
		if (widgets.Length > 0 && widgets[0].enabled)
		{
			Include(relativeTo, widgets[0].worldCorners, ref min, ref max, ref found);
		}
		for (int i = 0; i < content.childCount; i++)
		{
			Collect(relativeTo, content.GetChild(i), false, ref min, ref max, ref found);
		}
	}

	static void Include(Transform relativeTo, Vector3[] worldCorners, ref Vector3 min, ref Vector3 max, ref bool found)
	{
		foreach (Vector3 corner in worldCorners)
		{
			Vector3 v = relativeTo.InverseTransformPoint(corner);
			min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
			max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
		}
		found = true;
	}

	// How far to move the rectangle (minRect..maxRect) so that it lies inside the area, as NGUI works it
	// out: along an axis where the rectangle is larger, the area is widened by the difference each way.
	internal static Vector2 ConstrainRect(Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
	{
		Vector2 offset = Vector2.zero;
		float contentX = maxRect.x - minRect.x;
		float contentY = maxRect.y - minRect.y;
		float areaX = maxArea.x - minArea.x;
		float areaY = maxArea.y - minArea.y;
		if (contentX > areaX)
		{
			float diff = contentX - areaX;
			minArea.x -= diff;
			maxArea.x += diff;
		}
		if (contentY > areaY)
		{
			float diff = contentY - areaY;
			minArea.y -= diff;
			maxArea.y += diff;
		}
		if (minRect.x < minArea.x)
		{
			offset.x += minArea.x - minRect.x;
		}
		if (maxRect.x > maxArea.x)
		{
			offset.x -= maxRect.x - maxArea.x;
		}
		if (minRect.y < minArea.y)
		{
			offset.y += minArea.y - minRect.y;
		}
		if (maxRect.y > maxArea.y)
		{
			offset.y -= maxRect.y - maxArea.y;
		}
		return offset;
	}
}
