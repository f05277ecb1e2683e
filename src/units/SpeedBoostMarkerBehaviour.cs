using UnityEngine;

namespace units
{
	/// <summary>
	/// The ring on the ground that marks the area of a speed boost: Initialize sizes it to the
	/// boost's radius, and it turns slowly while it is there.
	/// </summary>
	public class SpeedBoostMarkerBehaviour : MonoBehaviour
	{
		private const float TURN_SPEED = 45f;

		public void Initialize(float radius)
		{
			Vector3 scale = transform.localScale;
			scale.x = radius * 2f;
			scale.z = radius * 2f;
			transform.localScale = scale;
		}

		void Update()
		{
			transform.Rotate(new Vector3(0f, TURN_SPEED * Time.deltaTime, 0f));
		}
	}
}
