using UnityEngine;

namespace ui.mechbay
{
	/// <summary>
	/// Draws an effect's renderers at render queue QueueDepth, so it sorts against the UI. With
	/// IncrementDepth each further renderer takes the next queue, keeping their order.
	/// </summary>
	public class SetRenderQueue : MonoBehaviour
	{
		public int QueueDepth = 3000;
		public bool IncrementDepth = false;

		private void Start()
		{
			int queue = QueueDepth;
			foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
			{
				renderer.material.renderQueue = queue;
				if (IncrementDepth)
				{
					queue++;
				}
			}
		}
	}
}
