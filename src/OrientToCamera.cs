using UnityEngine;

public class OrientToCamera : MonoBehaviour 
{

	// Update is called once per frame
	void Update () 
	{
		// Camera.main is null while no enabled camera is tagged MainCamera.
		if (Camera.main != null)
		{
			gameObject.transform.LookAt(Camera.main.transform.position);
		}
	}
}
