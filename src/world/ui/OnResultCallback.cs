/*
 * Declares a callback that receives a single bool success flag and returns nothing.
 */
namespace world.ui
{
	public delegate void OnResultCallback(bool success);
}
