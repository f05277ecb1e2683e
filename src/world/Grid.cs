namespace world
{
	/// <summary>
	/// The grid's contact and path types, which BlinkDragSelector names (its Contact and Path
	/// aliases) but uses none of yet; the base's grid itself is WorldGrid.
	/// </summary>
	public class Grid
	{
		public class Contact
		{
		}

		public class Path
		{
		}
	}
}
