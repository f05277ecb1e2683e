/*
 * Declares path state: a read-only Statemachine, a settable int CurrentNode and a settable Vector3
 * Points array.
 */
using Engine;
using UnityEngine;

namespace units.states
{
	public interface IPathState
	{
		Statemachine StateMachine
		{
			get;
		}

		int CurrentNode
		{
			get;
			set;
		}

		Vector3[] Points
		{
			get;
			set;
		}
	}
}
