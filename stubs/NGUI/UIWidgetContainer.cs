// Stand-in for the NGUI UI library: UIWidgetContainer and the two containers that lay out their
// children, UIGrid (fixed cells) and UITable (each child's own size).
using System.Collections.Generic;
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour
{
	// The active children (all when hideInactive is off), sorted by name when asked.
	internal static List<Transform> Children(Transform t, bool hideInactive, bool byName)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < t.childCount; i++)
		{
			Transform c = t.GetChild(i);
			if (!hideInactive || c.gameObject.activeSelf)
			{
				list.Add(c);
			}
		}
		if (byName)
		{
			list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		}
		return list;
	}
}

public class UIGrid : UIWidgetContainer
{
	public enum Arrangement
	{
		Horizontal,
		Vertical
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
		Custom
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;
	public bool repositionNow;

	void Start()
	{
		Reposition();
	}

	void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	// Puts the children cell by cell: along x (or down y), wrapping after maxPerLine.
	public void Reposition()
	{
		List<Transform> list = Children(transform, hideInactive, sorting == Sorting.Alphabetic);
		int x = 0, y = 0;
		foreach (Transform t in list)
		{
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, z) : new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}

public class UITable : UIWidgetContainer
{
	public enum Direction
	{
		Down,
		Up
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
		Custom
	}

	public int columns;
	public Direction direction = Direction.Down;
	public Sorting sorting = Sorting.None;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
	public bool hideInactive = true;
	public bool keepWithinPanel;
	public Vector2 padding = Vector2.zero;
	public bool repositionNow;

	void Start()
	{
		Reposition();
	}

	void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	// Puts the children in rows of `columns` (one row when 0), each cell as wide as the widest child
	// of its column and as high as the highest of its row, with the padding around each.
	public void Reposition()
	{
		List<Transform> list = Children(transform, hideInactive, sorting == Sorting.Alphabetic);
		int cols = columns > 0 ? columns : list.Count;
		if (cols == 0)
		{
			return;
		}
		int rows = (list.Count + cols - 1) / cols;
		Bounds[] b = new Bounds[list.Count];
		float[] colWidth = new float[cols];
		float[] rowHeight = new float[rows];
		for (int i = 0; i < list.Count; i++)
		{
			b[i] = NGUIMath.CalculateRelativeWidgetBounds(list[i], list[i]);
			colWidth[i % cols] = Mathf.Max(colWidth[i % cols], b[i].size.x);
			rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], b[i].size.y);
		}
		float y = 0f;
		for (int r = 0; r < rows; r++)
		{
			float x = 0f;
			for (int c = 0; c < cols && r * cols + c < list.Count; c++)
			{
				int i = r * cols + c;
				Vector3 pos = list[i].localPosition;
				pos.x = x + padding.x - b[i].min.x;
				pos.y = direction == Direction.Down ? -(y + padding.y) - b[i].max.y : y + padding.y - b[i].min.y;
				list[i].localPosition = pos;
				x += colWidth[c] + padding.x * 2f;
			}
			y += rowHeight[r] + padding.y * 2f;
		}
	}
}
