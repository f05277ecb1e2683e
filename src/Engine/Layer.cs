/*
 * Base for game layers: empty lifecycle hooks to override, and deinit marks the layer Done.
 */
namespace Engine
{
	public class Layer
	{
		public bool Done;

		public Layer() {}
		
		public virtual void init() {}
		public virtual void enable() {}
		public virtual void update( float time ) {}
		public virtual void disable() {}
		
		public virtual void deinit()
		{
			Done = true;
		}
	}
}
