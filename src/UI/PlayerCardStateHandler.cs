/*
 * Wires a player card's close behaviour: a standalone card closes on a click of its "Collider"
 * child, and an embedded card has that child switched off. Dragging any child scroll view,
 * inactive ones included, also closes the card. Every close path, dispose included, calls
 * UIDispatcher.playerCardClose.
 */
using UnityEngine;
using Engine;

namespace UI
{
	public class PlayerCardStateHandler 
	{
		public PlayerCardStateHandler(GameObject parent, bool standAlone)
		{
			if(standAlone)
				utils.NGUIUtils.setClick(parent, "Collider", new EventDelegate.Callback(onCollider));
			else
			{
				Transform collider = utils.UnityUtils.getTransform(parent, "Collider");
				collider.gameObject.SetActive(false); // we don't really need a collider if it's a substate
			}

			UIScrollView[] scrollViews = parent.GetComponentsInChildren<UIScrollView>(true);

			foreach(UIScrollView sv in scrollViews)
			{
				sv.onDragStarted = onScroll; // turns out this callback works great!
			}
		}

		public void dispose()
		{
			UIDispatcher.playerCardClose();
		}

		public void closeCard()
		{
			UIDispatcher.playerCardClose();
		}

		private void onScroll()
		{
			closeCard();
		}

		private void onCollider()
		{
			closeCard();
		}
	}
}
