/*
 * Adds a public XOffset field, default -1.275, to UICenterOnChild; this class does not read it.
 */
using UnityEngine;

namespace sw_ui
{
    public class sw_UICenterOnChild : UICenterOnChild
    {
        public float XOffset = -1.275f;

        public sw_UICenterOnChild() { }
    }
}
