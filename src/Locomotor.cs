/*
 * Holds a unit's movement tuning values (speed, acceleration, turn rate and radius), and the
 * component switches itself off at Start.
 */
using UnityEngine;

using Color = UnityEngine.Color;
using GameObject = UnityEngine.GameObject;
using Material = UnityEngine.Material;
using Space = UnityEngine.Space;
using Vector3 = UnityEngine.Vector3;


public class Locomotor : MonoBehaviour
{
	public bool Hover = false;
	public bool Offensive = false;
	public float MaxSpeed = 5.0f;
	public float Acceleration = 20.0f;
	public float RotateSpeed = 90.0f;
	public float Radius = 0.5f;

    private void Start()
    {
        useGUILayout = false;
		enabled=false;
    }

    public bool isLarge()
    {
        // The default radius of 0.5 does not count as large; only strictly greater values do.
        return Radius > 0.5f;
    }
}
