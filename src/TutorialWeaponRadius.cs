using UnityEngine;

public class TutorialWeaponRadius : MonoBehaviour 
{
	public float Radius = 1.0f;
	public float Thickness = 0.1f;
	public int NumSegments = 16;

	// Use this for initialization
	void Start () 
	{
		MeshFilter mFilter = NGUITools.AddMissingComponent< MeshFilter >(gameObject);
		// The mesh is built once in Start. Later changes to Radius, Thickness or NumSegments have
		// no effect.
		mFilter.mesh =  MeshUtils.CreateCircle(Radius, Thickness, NumSegments, new Vector2(134f/256f, 0f), new Vector2(186f/256f, 1f), new Vector2(0.3125f, 0f), new Vector2(0.46875f, 1f));
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
