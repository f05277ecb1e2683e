using UnityEngine;

using utils;

namespace world.ui
{
	/// <summary>
	/// Keeps a UI object over a point of the world: each frame the world position is turned into
	/// the UI's screen position, so floating text follows the camera as it pans and zooms.
	/// </summary>
	public class UpdatePosition : MonoBehaviour
	{
		/// <summary>
		/// The world position that the object stays over.
		/// </summary>
		public Vector3 Position;

		void LateUpdate()
		{
			transform.localPosition = NGUIUtils.convertToScreen(Position);
		}
	}
}
