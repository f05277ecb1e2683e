using UnityEngine;
using Engine;
using world;

namespace combat
{
	/// <summary>
	/// The ground press of the idle layer: a GroundStart, which pans the camera or, released,
	/// ends in a new idle layer. Built with world/GroundStart.cs.
	/// </summary>
	public partial class Idle
	{
		partial void makeDownLayer(Vector3 pos, ref Layer down)
		{
			down = new GroundStart(pos);
		}
	}
}
