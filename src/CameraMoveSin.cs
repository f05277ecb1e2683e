/*
 * Each frame adds Speed times the frame time to an angle in degrees, then places the object on a
 * circle of radius Distance around InitialPos and turns it to face InitialTargetPos.
 */
using UnityEngine;

public class CameraMoveSin : MonoBehaviour {
    public float Speed = 10f;
    public float Distance = 1f;
    public Vector3 InitialPos;
    public Vector3 InitialTargetPos;

    float m_angle;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        m_angle += Speed * Time.deltaTime;

        // The circle's axis is the object's own forward vector, and the starting offset is its
        // current up vector scaled by Distance.
        Quaternion rotation = Quaternion.AngleAxis(m_angle, transform.forward);
        Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
        Vector3 newPos = m.MultiplyVector(transform.up * Distance);
        newPos += InitialPos;

        this.transform.position = newPos;
        this.transform.LookAt(InitialTargetPos);
	}
}
