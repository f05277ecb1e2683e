using UnityEngine;

namespace utils
{
	/// <summary>
	/// Keeps its object turned to the main camera, as a flat sprite or label over a unit.
	/// </summary>
	public class Billboard : MonoBehaviour
	{
		void LateUpdate()
		{
			Camera camera = Camera.main;
			if (camera != null)
			{
				transform.rotation = camera.transform.rotation;
			}
		}
	}
}
