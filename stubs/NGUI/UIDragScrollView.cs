// Stand-in for the NGUI UI library: UIDragScrollView, which hands the drags on its object to a scroll
// view; the host does not drag, so it only keeps its scroll view and whether it is enabled.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}
