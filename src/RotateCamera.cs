/*
 * Orbits this object around the world origin. A left-mouse drag sets rotation angles relative to
 * the rotation at the start of the drag, while a two-finger pinch and the scroll wheel scale
 * m_cameraZoom through UpdateZoom. Every frame the object is placed at a point behind the origin,
 * rotated by m_finalMatrix, and turned to face the origin. OnGUI writes a frame counter to a UI
 * label.
 */
using UnityEngine;


public class RotateCamera : MonoBehaviour 
{
	private float    m_cameraZoom = 2.0F;
	private float    m_rotationMultiplier =0.2f;
	
	//const
	const float MIN_ZOOM = 1;
	const float MAX_ZOOM = 5;
	
	Vector3 m_originalMousePos;

	bool m_startDragging = false;
	
	Vector3 m_previousAngle = Vector3.zero;
	Matrix4x4 m_finalMatrix = Matrix4x4.identity;
	
	float m_previousDistance;

	void Start () 
	{
		m_originalMousePos = Input.mousePosition;
		m_previousAngle = Vector3.zero;
		m_finalMatrix = Matrix4x4.identity;
	}
	/// <summary>
	/// Update view
	/// </summary>
	void Update ()
	{	
			
		if (Input.touchCount == 2)
		{
			float distance = Vector3.Distance(Input.touches[0].position, Input.touches[1].position);
			float deltaDistance = distance-m_previousDistance;
		
			// Pinch changes of 2 pixels or less are ignored, and m_previousDistance is only
			// updated when a change counts.
			if (Mathf.Abs(deltaDistance) > 2)
			{			
				UpdateZoom(deltaDistance);
				m_previousDistance = distance;
			}
		}	
		else if (Input.GetMouseButton(0))
		{
			if (!m_startDragging)
			{
				m_originalMousePos = Input.mousePosition;
				m_previousAngle = gameObject.transform.localRotation.eulerAngles;
				m_startDragging = true;				
			}
						
			Vector3 deltaPosition = m_originalMousePos - Input.mousePosition;
			
			// Pitch carries an extra factor of PI/2 that yaw lacks: at multiplier 0.15, a 10-pixel
			// drag gives about 2.36 degrees of pitch but only 1.5 degrees of yaw.
			Vector3 angle = new Vector3((deltaPosition.y*m_rotationMultiplier*Mathf.PI*0.5f), 
										(-deltaPosition.x*m_rotationMultiplier), 
										0);

			Vector3 finalAngle = m_previousAngle+angle;			
			m_finalMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(finalAngle), Vector3.one);								
		}
		else
		{
			m_startDragging = false;
		}
		UpdateZoom(Input.GetAxis("Mouse ScrollWheel"));
		Vector3 mult = new Vector3(0, 0, -m_cameraZoom-1);
		Vector3 newPosition = m_finalMatrix.MultiplyPoint( mult );
		gameObject.transform.localPosition = newPosition;			
		gameObject.transform.LookAt(Vector3.zero);
	}
	
	private void OnGUI () 
	{    
		utils.FPS.update(Time.deltaTime);
		utils.NGUIUtils.setLabel (GameObject.Find ("UI Root (2D)"), "Label FPS", utils.FPS.Frames.ToString());		
   }
	
	void UpdateZoom(float delta)
	{
		//Zoom the camera in
		if (delta > 0)
		{
			 m_cameraZoom *= 0.98f;
		}
		//Zoom the camera back out
		else if (delta < 0)
		{
			m_cameraZoom *= 1.02f;
		}	
		m_cameraZoom = Mathf.Clamp (m_cameraZoom, 0.1f, MAX_ZOOM);
		// Zooming in below 1 also slows rotation: zoom 0.5 gives a multiplier of 0.075, while any
		// zoom of 1 or more gives 0.15.
		m_rotationMultiplier = Mathf.Clamp (m_cameraZoom, 0.1f, 1) * 0.15f;
		
	} 
}
