/*
 * Declares a single read-only float Modifier property for implementers to expose.
 */
using UnityEngine;

namespace units
{
	public interface ISpeedModifier
	{
		float Modifier
		{
			get;
		}
	}
}
