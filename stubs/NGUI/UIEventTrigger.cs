// Stand-in for the NGUI UI library: UIEventTrigger, which runs its lists of callbacks on the touch events.
using System.Collections.Generic;
using UnityEngine;

public class UIEventTrigger : MonoBehaviour
{
	// The trigger whose callbacks are running.
	public static UIEventTrigger current;

	public List<EventDelegate> onRelease = new List<EventDelegate>();
	public List<EventDelegate> onClick = new List<EventDelegate>();

	void OnPress(bool pressed)
	{
		if (!pressed)
		{
			Run(onRelease);
		}
	}

	void OnClick()
	{
		Run(onClick);
	}

	// As in NGUI, an event that comes while a trigger's callbacks run is ignored.
	void Run(List<EventDelegate> list)
	{
		if (current != null)
		{
			return;
		}
		current = this;
		try
		{
			EventDelegate.Execute(list);
		}
		finally
		{
			current = null;
		}
	}
}
