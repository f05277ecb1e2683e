using System.Linq;
using UnityEngine;

/*
 * Class <MetaMapTimerMesh>
 * 
 * This is a proof of concept class to demonstrate how to render a slice of a unit
 * circle using a managed mesh object.  Currently, using NGUI and the NGUI_BarAndWedge
 * asset for this functionality; however, NGUI does not quite provide support for the
 * entire circle.  For example, we may not need (for this use case), an inner circle,
 * but NGUI does not provide any way to specify an inner/outer radius or to render
 * a full circle (ie. 0-360 degrees).
 * 
 */
using metaMap;
using settings;

namespace metaMap
{
	/**********************************************************************/

	public class MetaMapTimer
	{
		private long m_startTime;

		/******************************************************************/
		
		public long StartTime
		{
			get
			{
				return m_startTime;
			}
		}

		/******************************************************************/

		public MetaMapTimer()
		{
		}
		
		/******************************************************************/
		
		public void start(long time)
		{
			m_startTime = time;
		}
		
		/******************************************************************/

		public bool complete(long currentTime, long matureTime)
		{			
			// Completion is inclusive: the timer is complete once currentTime reaches start plus
			// matureTime, in the same units as start.
			long delta = m_startTime + matureTime;
			return currentTime >= delta;
		}
		
		/******************************************************************/

		public long delta(long currentTime, long matureTime)
		{
			long maturationEndTime = m_startTime + matureTime;
			long delta = maturationEndTime - currentTime;
			// Remaining time is clamped at zero once the end time has passed.
			if (delta < 0L)
			{
				// Ensure it is not less than zero, rendering errors in UI
				delta = 0L;
			}

			return delta;
		}
		
		/******************************************************************/
	}

}


public class MetaMapTimerMesh
{
#region Ring Generation
	public float InnerRadius;
	public float OuterRadius = 1f;
	public float ArcDivision = 10f;

	private Mesh m_mesh;
	private GameObject m_obj;
	
	public MetaMapTimerMesh(GameObject parent, string name, string materialName, Color color, int renderQueue)
	{
		m_obj = new GameObject(name);
		m_obj.transform.parent        = parent.transform;
		m_obj.transform.localPosition = Vector3.forward * 0.005f;
		m_obj.transform.localRotation = Quaternion.AngleAxis(180f, Vector3.up);
		m_obj.transform.localScale    = Vector3.one * 0.025f;

		MeshRenderer meshRenderer     = m_obj.AddComponent<MeshRenderer>();
		// The cached material is copied so that this timer's colour and render queue leave other
		// users of the material untouched.
		meshRenderer.material         = (Material)GameObject.Instantiate(utils.MaterialCache.getMaterial(materialName));
		meshRenderer.material.color   = color;
		meshRenderer.material.renderQueue = renderQueue;

		//Generate the mesh
		m_mesh                        = new Mesh();
		// The mesh is rebuilt on every Update.
		m_mesh.MarkDynamic();
		
		MeshFilter meshFilter         = m_obj.AddComponent<MeshFilter>();
		meshFilter.mesh               = m_mesh;
	}

	public void Update(float normalizedTime)
	{
		UpdateMesh(normalizedTime);
	}
	
	private void UpdateMesh(float normalizedTime)
	{
		// Zero is raised to 0.0001 so the mesh always has at least two segments; values above one
		// are clamped to a full circle.
		if (normalizedTime <= 0) normalizedTime = 0.0001f;
		if (normalizedTime >= 1) normalizedTime = 1f;
	
		// One segment per ArcDivision degrees of the arc, plus two so even a tiny slice has a
		// wedge and a separate end vertex. At 0.5 with ArcDivision 10 this gives 180/10 + 2 = 20
		// segments.
		int numSegments = (int) (normalizedTime * 360f / ArcDivision) + 2 ;	// Get the appropriate number of segments (for the size of the arc)

		InnerRadius = Mathf.Max (InnerRadius, 0f);

		// A zero inner radius draws a filled pie, otherwise a ring. Negative values were clamped
		// to zero just above.
		if (InnerRadius != 0f)
		{
			CreateCircleSliceTimer(normalizedTime, numSegments);
		}
		else
		{
			CreatePieSliceTimer(normalizedTime, numSegments);
		}


	}
	

		
	// Generates a mesh for a "radar timer" UI thingypops...creates a "pie" slice...
	private void CreatePieSliceTimer(float normalizedTime, int numSegments)
	{
		// Total num vertices for the slice
		int numVertices = numSegments + 1;
		// Total number of indice values to draw triangles for slice
		int numIndices  = numSegments * 3;

		// Things needed to generate the mesh
		Vector3[] vertices = new Vector3[numVertices];
		Color[] colors     = new Color[numVertices];
		Vector2[] uvs      = new Vector2[numVertices];

		vertices[0]        = Vector3.zero;
		colors[0]          = Color.white;
		uvs[0]             = new Vector2(0.5f, 0.5f);
		
		for(int i = 0; i < numVertices - 1; i++) 
		{
			// Sin for x and Cos for y start the arc at +y and sweep toward +x.
			float x = Mathf.Sin((ArcDivision * (float)i) * Mathf.Deg2Rad);
			float y = Mathf.Cos((ArcDivision * (float)i) * Mathf.Deg2Rad);
			vertices[i + 1] = new Vector3(x, y, 0f) * OuterRadius;
			uvs[i + 1]      = new Vector2(x * 0.5f + 0.5f, y * 0.5f + 0.5f);
			colors[i + 1]   = Color.white;
		}

		float x2 = Mathf.Sin(normalizedTime * Mathf.PI * 2f);
		float y2 = Mathf.Cos(normalizedTime * Mathf.PI * 2f);
		// This overwrites the last stepped vertex so the arc ends exactly at normalizedTime rather
		// than at a multiple of ArcDivision.
		vertices[numVertices - 1] = new Vector3(x2, y2, 0f) * OuterRadius;
		uvs[numVertices - 1]      = new Vector2(x2 * 0.5f + 0.5f, y2 * 0.5f + 0.5f);
		colors[numVertices - 1]   = Color.white;

		// Create indices
		int[] indices = new int[numIndices];
		int index = 0;
		for(int i = 1; i < numSegments; i++)
		{
			indices[index++] = 0;
			indices[index++] = i;
			indices[index++] = i + 1;
		}

		// Assign to the mesh
		m_mesh.Clear();
		m_mesh.vertices = vertices; 
		m_mesh.uv       = uvs;
		m_mesh.colors   = colors;
		m_mesh.SetTriangles(indices, 0);
		// Passing false keeps the vertex data readable so the next Update can clear and rewrite
		// the mesh.
		m_mesh.UploadMeshData(false);
	}

	// Functionally the same as "CreatePieSliceTimer" except we now let the user define an inner radius...creates a ring...
	private void CreateCircleSliceTimer(float normalizedTime, int numSegments)
	{
		// Vertices come in pairs: even indices on the inner radius, odd ones on the outer radius.
		int numVertices = numSegments * 2;
		// Two triangles join each pair of neighbouring vertex pairs, so 20 segments give (40 - 2)
		// * 3 = 114 indices.
		int numIndices = (numVertices - 2) * 3;

		// Things needed to generate the mesh
		Vector3[] vertices = new Vector3[numVertices];
		Color[] colors = new Color[numVertices];
		Vector2[] uvs = new Vector2[numVertices];

		for (int i = 0; i < numSegments - 1; i++)
		{
			float x = Mathf.Sin((ArcDivision * (float)i) * Mathf.Deg2Rad);
			float y = Mathf.Cos((ArcDivision * (float)i) * Mathf.Deg2Rad);
			int innerVert = i * 2;
			int outerVert = innerVert + 1;
			vertices[innerVert] = new Vector3(x, y, 0) * InnerRadius;
			vertices[outerVert] = new Vector3(x, y, 0) * OuterRadius;
			uvs[innerVert] = Vector2.zero;
			uvs[outerVert] = Vector2.zero;
			colors[innerVert] = Color.white;
			colors[outerVert] = Color.white;
		}

		// The final inner/outer pair is placed at the exact end angle, overwriting the stepped
		// positions.
		float x2 = Mathf.Sin(normalizedTime * Mathf.PI * 2f);
		float y2 = Mathf.Cos(normalizedTime * Mathf.PI * 2f);
		vertices[numVertices - 2] = new Vector3(x2, y2, 0) * InnerRadius;
		vertices[numVertices - 1] = new Vector3(x2, y2, 0) * OuterRadius;
		uvs[numVertices - 2] = Vector2.zero;
		uvs[numVertices - 1] = Vector2.zero;
		colors[numVertices - 2] = Color.white;
		colors[numVertices - 1] = Color.white;

		// Create indices
		int[] indices = new int[numIndices];
		int index = 0;
		// The highest index used is innerVert + 3 = 2 * numSegments - 1, the last vertex.
		for (int i = 0; i < numSegments - 1; i++)
		{
			int innerVert = i * 2;
			//    1-y-3
			// innerVert
			indices[index++] = innerVert;
			indices[index++] = innerVert + 1;
			indices[index++] = innerVert + 3;

			//   0---2
			//    1-y
			// innerVert
			indices[index++] = innerVert;
			indices[index++] = innerVert + 3;
			indices[index++] = innerVert + 2;
		}

		// Assign to the mesh
		m_mesh.Clear();
		m_mesh.vertices = vertices;
		m_mesh.uv = uvs;
		m_mesh.colors = colors;
		m_mesh.SetTriangles(indices, 0);
		m_mesh.UploadMeshData(false);
	}

	public void Dispose()
	{
		GameObject.Destroy(m_obj);
		m_obj = null;
		// The mesh was created in code, so it is destroyed separately from the GameObject.
		GameObject.Destroy(m_mesh);
		m_mesh = null;
	}
#endregion
}
