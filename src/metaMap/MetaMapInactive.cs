using Engine;

namespace metaMap
{
	/// <summary>
	/// The meta map while it takes no input, as the tutorial starts it: the only layer of the
	/// stack, it reacts to no touch. The camera's control, turned off with it, comes back when the
	/// layer goes.
	/// </summary>
	public class MetaMapInactive : Layer
	{
		public override void deinit()
		{
			if (MetaCamera.Instance != null)
			{
				MetaCamera.Instance.enable(true);
			}
			base.deinit();
		}
	}
}
