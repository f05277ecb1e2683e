/*
 * Adds a query that reads the sign of the horizontal offset the panel would apply to bring the
 * content bounds inside its clip area. A negative offset gives Left, a positive one Right, and
 * zero None.
 */
using UnityEngine;

public class sw_UIScrollView : UIScrollView
{
    public enum HorizontalScrollConstraint
    {
        None,
        Left,
        Right
    }

    public HorizontalScrollConstraint getHorizontalScrollConstraint()
    {
        Bounds b = bounds;
        Vector3 constraint = mPanel.CalculateConstrainOffset(b.min, b.max);

        if (constraint.x < 0)
        {
            return HorizontalScrollConstraint.Left;
        }
        else if (constraint.x > 0)
        {
            return HorizontalScrollConstraint.Right;
        }

        return HorizontalScrollConstraint.None;
    }
}
