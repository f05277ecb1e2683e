// Stand-in for the NGUI UI library: EventDelegate, the callbacks kept in the widgets' event lists.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	// As in NGUI, a callback on a MonoBehaviour is kept as its target and method name, which survive
	// Instantiate and are called by reflection while the target lives; any other callback (a lambda,
	// a static method, a plain object's method) is kept as it is.
	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	[NonSerialized] Callback mRawDelegate;
	[NonSerialized] MethodInfo mMethod;

	public EventDelegate(Callback call)
	{
		MonoBehaviour target = call != null ? call.Target as MonoBehaviour : null;
		if (!ReferenceEquals(target, null))
		{
			mTarget = target;
			mMethodName = call.Method.Name;
			mMethod = call.Method;
		}
		else
		{
			mRawDelegate = call;
		}
	}

	// Calls the callback; false when there is none, or when its target was destroyed.
	bool Run()
	{
		if (mRawDelegate != null)
		{
			mRawDelegate();
			return true;
		}
		if (mTarget == null || string.IsNullOrEmpty(mMethodName))
		{
			return false;
		}
		MethodInfo method = mMethod != null && mMethod.DeclaringType.IsInstanceOfType(mTarget) ? mMethod : null;
		for (Type t = mTarget.GetType(); t != null && method == null; t = t.BaseType)
		{
			method = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
		}
		if (method == null)
		{
			Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType());
			return false;
		}
		try
		{
			method.Invoke(mTarget, null);
		}
		catch (TargetInvocationException e)
		{
			System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
		}
		return true;
	}

	bool Matches(Callback call)
	{
		if (call == null)
		{
			return false;
		}
		if (mRawDelegate != null)
		{
			return mRawDelegate.Equals(call);
		}
		return ReferenceEquals(mTarget, call.Target) && mMethodName == call.Method.Name;
	}

	// Runs every delegate of the list in order. A callback may change the list (Set, Remove) while it
	// runs; as in NGUI, the walk then goes on from where the list now stands. An exception goes up to
	// the caller, as in NGUI in the editor.
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
		{
			return;
		}
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del != null)
			{
				del.Run();
				if (i >= list.Count)
				{
					break;
				}
				if (list[i] != del)
				{
					continue;
				}
			}
			++i;
		}
	}

	// Adds the callback unless the list has it already; returns its delegate.
	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		if (list == null)
		{
			Debug.LogWarning("Attempting to add a callback to a list that's null");
			return null;
		}
		foreach (EventDelegate del in list)
		{
			if (del != null && del.Matches(callback))
			{
				return del;
			}
		}
		EventDelegate added = new EventDelegate(callback);
		list.Add(added);
		return added;
	}

	// Replaces the whole list with this one callback.
	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null)
		{
			return null;
		}
		EventDelegate del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null)
		{
			return false;
		}
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] != null && list[i].Matches(callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
}
