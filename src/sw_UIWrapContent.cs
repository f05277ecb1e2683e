/*
 * Reports each item UIWrapContent repositions, with its panel index and a logical index taken from
 * its position. PopulateChildren resets positions through a message that needs no receiver, then
 * updates every child in sibling order.
 */
using UnityEngine;

public class sw_UIWrapContent : UIWrapContent
{
    public delegate void onUpdateItem(Transform item, int panelIndex, int logicalIndex);
    public onUpdateItem OnUpdateItem;

    public void PopulateChildren(Transform transform)
    {
        SendMessage("ResetChildPositions", SendMessageOptions.DontRequireReceiver);
        UpdateChildren(transform);
    }

    public void UpdateChildren(Transform transform)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            UpdateItem(child, i);
        }
    }

    protected override void UpdateItem(Transform item, int index)
    {
        base.UpdateItem(item, index);
        // Example: for a vertical list with itemSize 100, an item at y -300 gets logical index 3.
        // OnUpdateItem is called without a check, so it must be set first.
        int logicalIndex = Mathf.RoundToInt((mHorizontal ? item.localPosition.x : item.localPosition.y) / itemSize);
        OnUpdateItem(item, index, Mathf.Abs(logicalIndex));
    }
}
