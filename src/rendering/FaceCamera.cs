using UnityEngine;

namespace rendering
{
	/// <summary>
	/// Keeps a marker turned to the camera however its parents turn. Screen aligned, it takes the
	/// camera's rotation; otherwise it stands upright on RotationParent (about that object's up
	/// axis) and turns its face to the camera.
	/// </summary>
	public class FaceCamera : MonoBehaviour
	{
		public bool IsScreenAligned;
		public GameObject RotationParent;

		void LateUpdate()
		{
			Camera camera = Camera.main;
			if (camera == null)
			{
				return;
			}
			if (IsScreenAligned)
			{
				transform.rotation = camera.transform.rotation;
				return;
			}
			Vector3 up = RotationParent != null ? RotationParent.transform.up : Vector3.up;
			Vector3 toCamera = camera.transform.position - transform.position;
			Vector3 facing = toCamera - up * Vector3.Dot(toCamera, up);
			if (facing.sqrMagnitude > 0f)
			{
				transform.rotation = Quaternion.LookRotation(-facing, up);
			}
		}
	}
}
