/*
 * Builds a short-lived flat mesh strip on the ground along one dash leg and fades it out over
 * time. Create places the object at the start point, builds two mirrored halves, one on each side
 * of the line, each with a 1-unit fade section at both ends, and adds this component. Start sets
 * the lifetime, and Update ramps the material's _Fade value once a short delay has passed.
 */
using UnityEngine;
using Engine;

namespace units { 
public class DashLineFX : MonoBehaviour {
	// Constants --------------------------------------------------------------
	private const float Y_OFFSET = 0.5f;
	
	private const float UV_TILING = 0.125f; // 1/8
	private const float FADE_DIST = 1f;
	private const float UV_FADE_DIST = 0.125f;
	private const float UV_BUFFER = 0.15f;
	
	private const float WIDTH = 3f;
	
	/// <summary>
	/// Lifetime in seconds; Start schedules destruction after this long.
	/// </summary>
	private float m_totalTime = 1.5f;
	
	// Members ----------------------------------------------------------------
	private float m_delay;
	
	private float m_timer;
	
	private Material m_material;

	// Creation ---------------------------------------------------------------
	public static GameObject Create(Vector3 startPos, Vector3 endPos, int LUTIndex) {
		GameObject go = new GameObject("DashLineFX");
		// Vertices are local to this start point.
		go.transform.position = startPos; 
		
		float len = Vector3.Distance(startPos, endPos);
		Vector3 forward = Vector3.Normalize(endPos - startPos);
		
		// Horizontal perpendicular scaled to the half-width, 3 units; the right half adds it and
		// the left half subtracts it.
		Vector3 right = Vector3.Cross(Vector3.up, forward) * WIDTH;
		
		Vector3 vec = forward * len;
		Vector3 vecFade = forward * FADE_DIST;
		// Point 1 unit before the end, where the end fade section begins.
		Vector3 vecFadeEnd = (forward * len) - (forward * FADE_DIST);
		
		Vector3[] verts = new Vector3[12];
		// Every vertex uses Y_OFFSET, so the strip lies flat regardless of any height difference
		// between start and end.
		verts[0] = new Vector3(0f, Y_OFFSET, 0f);
		verts[1] = new Vector3(vecFade.x, Y_OFFSET, vecFade.z);
		verts[2] = new Vector3(vecFade.x + right.x, Y_OFFSET, vecFade.z + right.z);
		verts[3] = new Vector3(vecFadeEnd.x, Y_OFFSET, vecFadeEnd.z);
		verts[4] = new Vector3(vec.x, Y_OFFSET, vec.z);
		verts[5] = new Vector3(vecFadeEnd.x + right.x, Y_OFFSET, vecFadeEnd.z + right.z);
		
		verts[6] = verts[0];
		verts[7] = verts[1];
		verts[8] = new Vector3(vecFade.x - right.x, Y_OFFSET, vecFade.z - right.z);
		verts[9] = verts[3];
		verts[10] = verts[4];
		verts[11] = new Vector3(vecFadeEnd.x - right.x, Y_OFFSET, vecFadeEnd.z - right.z);
		
		int[] indices = {
			 0, 1, 2, 2, 1, 3, 2, // player side
			 3, 5, 5, 3, 4,
			 6, 8, 7, 7, 8, 11, // enemy side
			 7, 11, 9, 9, 11, 10
		};
		
		// Texture repeats once every 8 units: a 16-unit leg spans u from 0 to 2. The left half is
		// shifted by 0.5 in u.
		float modLen = len * UV_TILING;
		Vector2[] uv0 = new Vector2[12];
		uv0[0] = new Vector2(0f, 0.05f);
		uv0[1] = new Vector2(0f + UV_TILING, 0.05f);
		uv0[2] = new Vector2(0f + UV_TILING, 0.85f);
		uv0[3] = new Vector2(modLen - UV_TILING, 0.05f);
		uv0[4] = new Vector2(modLen, 0.05f);
		uv0[5] = new Vector2(modLen - UV_TILING, 0.85f);
		uv0[6] = new Vector2(0.5f, 0f);
		uv0[7] = new Vector2(0.5f + UV_TILING, 0.05f);
		uv0[8] = new Vector2(0.5f + UV_TILING, 0.85f);
		uv0[9] = new Vector2((modLen - UV_TILING) + 0.5f, 0.05f);
		uv0[10] = new Vector2(modLen + 0.5f, 0.05f);
		uv0[11] = new Vector2((modLen - UV_TILING) + 0.5f, 0.85f);
		
		// Fraction of the length covered by the 1-unit fade section: a 4-unit leg gives 0.25.
		// uv1.y is 0.5 on the centre line, 0 at the right edge and 1 at the left edge.
		float diff = 1f / len;
		Vector2[] uv1 = new Vector2[12];
		uv1[0] = new Vector2(0f, 0.5f);
		uv1[1] = new Vector2(0f + diff, 0.5f);
		uv1[2] = new Vector2(0f + diff, 0f);
		uv1[3] = new Vector2(1f - diff, 0.5f);
		uv1[4] = new Vector2(1f, 0.5f);
		uv1[5] = new Vector2(1f - diff, 0f);
		uv1[6] = uv1[0];
		uv1[7] = uv1[1];
		uv1[8] = new Vector2(0f + diff, 1f);
		uv1[9] = uv1[3];
		uv1[10] = uv1[4];
		uv1[11] = new Vector2(1f - diff, 1f);
		
		Color[] colors = new Color[12];
		// Both halves share one pattern: green at the two tips, white at the inner fade points on
		// the line, black at the outer edge points.
		colors[0] = Color.green;
		colors[1] = Color.white;
		colors[2] = Color.black;
		colors[3] = Color.white;
		colors[4] = Color.green;
		colors[5] = Color.black;
		colors[6] = Color.green;
		colors[7] = Color.white;
		colors[8] = Color.black;
		colors[9] = Color.white;
		colors[10] = Color.green;
		colors[11] = Color.black;
		
		Mesh mesh = new Mesh();
		mesh.vertices = verts;
		mesh.uv = uv0;
		mesh.uv1 = uv1;
		mesh.colors = colors;
		mesh.SetIndices(indices, MeshTopology.Triangles, 0);
		
		MeshFilter mf = go.AddComponent<MeshFilter>();
		mf.mesh = mesh;
		
		MeshRenderer mr = go.AddComponent<MeshRenderer>();
		// A per-object copy, so setting _LUTIndex and _Fade does not change the cached material.
		mr.material = (Material)Object.Instantiate(utils.MaterialCache.getMaterial("fx:materials/DashLineFX"));
		mr.material.SetFloat("_LUTIndex", LUTIndex);
		
		go.AddComponent<DashLineFX>();
		return go;
	}
	
	void Start() {
		m_timer = m_totalTime;
		m_delay = UV_BUFFER;
		m_material = GetComponent<MeshRenderer>().material;
		m_material.SetFloat("_Fade", 0f);
		
		Destroy(gameObject, m_totalTime);
	}
	
	/// <summary>
	/// After the 0.15 s delay, _Fade is the elapsed fraction of m_totalTime. Because destruction
	/// comes 1.5 s after Start, the last value set is about 0.9.
	/// </summary>
	void Update() {
		if (m_delay > 0) {
			m_delay -= Time.deltaTime;
		} else {
			m_timer -= Time.deltaTime;
			m_material.SetFloat("_Fade", 1f - m_timer / m_totalTime);
		}
	}
}

}
