using UnityEngine;

namespace units
{
	/// <summary>
	/// Moving an object of the base: where it may not stand, it and its rings show in
	/// INVALID_COLOR (red, as combat's SelectionRenderer marks an invalid spot).
	/// </summary>
	public static class BaseObjectMove
	{
		public static Color INVALID_COLOR = new Color(1.0f, 0.25f, 0.2f, 1.0f);
	}
}
