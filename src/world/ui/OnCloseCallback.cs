/*
 * Declares a parameterless callback for close notifications that returns nothing.
 */
namespace world.ui
{
	public delegate void OnCloseCallback();
}
