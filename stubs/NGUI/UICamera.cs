// Stand-in for the NGUI UI library: UICamera, which turns the host's input into NGUI's events.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	// The camera and the UICamera of the last event; the camera is kept after it, as in NGUI.
	public static Camera currentCamera;
	public static UICamera current;

	// As in NGUI: the object that gets a copy of every event, and the object last touched.
	public static GameObject genericEventHandler;
	public static GameObject hoveredObject;

	static readonly List<UICamera> s_list = new List<UICamera>();
	static GameObject s_selection;
	static int s_notifying;

	// The object that has the focus (an input being edited). Setting it tells the old one OnSelect(false)
	// and the new one OnSelect(true).
	public static GameObject selectedObject
	{
		get
		{
			if (s_selection != null && s_selection.activeInHierarchy)
			{
				return s_selection;
			}
			s_selection = null;
			return null;
		}
		set
		{
			if (s_selection == value)
			{
				return;
			}
			GameObject old = s_selection;
			s_selection = value;
			if (old != null)
			{
				Notify(old, "OnSelect", false);
			}
			if (value != null)
			{
				Notify(value, "OnSelect", true);
			}
		}
	}

	// Sends the event to the object's behaviours when it is active; a receiver is not required. As in
	// NGUI, events raised from events are cut off past ten deep.
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (s_notifying > 10 || !NGUITools.GetActive(go))
		{
			return;
		}
		++s_notifying;
		try
		{
			go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
			if (genericEventHandler != null && genericEventHandler != go)
			{
				genericEventHandler.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
			}
		}
		finally
		{
			--s_notifying;
		}
	}

	// A tap on the object: pressed (it takes the focus), released, clicked. False when the object cannot
	// be touched (inactive, or its collider is off), and then nothing is sent.
	public static bool Click(GameObject go)
	{
		if (!Touch(go, true))
		{
			return false;
		}
		Release(go, true);
		return true;
	}

	// A press and a release on the object without a click, as when the finger slides off before lifting.
	public static bool Press(GameObject go)
	{
		if (!Touch(go, true))
		{
			return false;
		}
		Release(go, false);
		return true;
	}

	// A drag of the slider on the object (or under it) to the value: pressed, moved (its onChange runs),
	// released. False when there is no slider there.
	public static bool Slide(GameObject go, float value)
	{
		UISlider slider = go != null ? go.GetComponentInChildren<UISlider>() : null;
		if (slider == null || !Touch(slider.gameObject, true))
		{
			return false;
		}
		slider.value = value;
		Release(slider.gameObject, false);
		return true;
	}

	// Typing on the input on the object (or under it): it takes the focus, gets the text as its value,
	// submits it (the keyboard's Done) and loses the focus. False when there is no enabled input there.
	public static bool Type(GameObject go, string text)
	{
		UIInput input = null;
		if (go != null)
		{
			UIInput[] inputs = go.GetComponents<UIInput>();
			input = inputs.Length > 0 ? inputs[0] : go.GetComponentInChildren<UIInput>();
		}
		if (input == null || !Touch(input.gameObject, false))
		{
			return false;
		}
		try
		{
			selectedObject = input.gameObject;
			if (!input.isSelected)
			{
				return false;
			}
			input.value = text;
			input.Submit();
			if (selectedObject == input.gameObject)
			{
				selectedObject = null;
			}
			return true;
		}
		finally
		{
			current = null;
		}
	}

	// Picks the camera that sees the object and, when asked, presses it and gives it the focus. As NGUI's
	// raycast, it misses an object whose collider is off.
	static bool Touch(GameObject go, bool press)
	{
		if (!NGUITools.GetActive(go))
		{
			return false;
		}
		Collider[] colliders = go.GetComponents<Collider>();
		if (colliders.Length > 0 && !colliders[0].enabled)
		{
			return false;
		}
		hoveredObject = go;
		current = CameraFor(go);
		if (current != null)
		{
			currentCamera = current.GetComponent<Camera>();
		}
		if (press)
		{
			Input.Tap(go.GetComponentInParent<UIRoot>() == null);
			Notify(go, "OnPress", true);
			selectedObject = go;
		}
		return true;
	}

	static void Release(GameObject go, bool click)
	{
		try
		{
			Notify(go, "OnPress", false);
			if (click)
			{
				Notify(go, "OnClick", null);
			}
		}
		finally
		{
			current = null;
		}
	}

	// The enabled UICamera under the same root as the object; else the first enabled one.
	static UICamera CameraFor(GameObject go)
	{
		Transform root = go.transform.root;
		foreach (UICamera cam in s_list)
		{
			if (cam.transform.root == root)
			{
				return cam;
			}
		}
		return s_list.Count > 0 ? s_list[0] : null;
	}

	void OnEnable()
	{
		s_list.Add(this);
	}

	void OnDisable()
	{
		s_list.Remove(this);
		if (current == this)
		{
			current = null;
		}
	}

	// NGUI's cameras look for touches every frame, which keeps currentCamera set once a UI camera runs.
	void Update()
	{
		if (currentCamera == null)
		{
			currentCamera = GetComponent<Camera>();
		}
	}
}
