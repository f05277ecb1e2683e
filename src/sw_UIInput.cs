/*
 * UIInput subclass that, after the base handling, passes every selection change to the optional
 * Select callback.
 */
using UnityEngine;

class sw_UIInput : UIInput
{
    public delegate void onSelect(bool isSelected);
    public onSelect Select;

    protected override void OnSelect(bool isSelected)
    {
        base.OnSelect(isSelected);

        if (Select != null)
        {
            Select(isSelected);
        }
    }
}
