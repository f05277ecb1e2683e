using System.Collections.Generic;
using UnityEngine;
using rendering;

/// <summary>
/// Makes the decal objects of DecalTemplates: a flat quad on the ground with the template's
/// atlas slot, tint and material (a shared decal material when the template has none), under
/// the parent given. It keeps the decals of the map being built until Reset.
/// </summary>
public class DecalManager
{
	private const string DECAL_SHADER = "Decal";

	private static Material s_material;
	private static List<GameObject> s_decals = new List<GameObject>();

	public static void Init()
	{
		if (s_material == null)
		{
			s_material = new Material(Shader.Find(DECAL_SHADER));
		}
	}

	/// <summary>
	/// Forgets the decals made so far; a new map starts with none.
	/// </summary>
	public static void Reset()
	{
		s_decals.Clear();
	}

	public static GameObject CreateDecalObject(DecalTemplate template, Transform parent)
	{
		Init();
		GameObject decal = new GameObject("Decal");
		decal.transform.parent = parent;
		decal.transform.position = template.transform.position;

		Rect uv = template.atlasRect();
		float x = template.Width * 0.5f;
		float z = template.Height * 0.5f;
		Mesh mesh = new Mesh();
		mesh.vertices = new Vector3[] {
			new Vector3(-x, 0f, -z), new Vector3(-x, 0f, z), new Vector3(x, 0f, z), new Vector3(x, 0f, -z)
		};
		mesh.uv = new Vector2[] {
			new Vector2(uv.xMin, uv.yMin), new Vector2(uv.xMin, uv.yMax), new Vector2(uv.xMax, uv.yMax), new Vector2(uv.xMax, uv.yMin)
		};
		mesh.colors = new Color[] { template.Tint, template.Tint, template.Tint, template.Tint };
		mesh.SetIndices(new int[] { 0, 1, 2, 0, 2, 3 }, MeshTopology.Triangles, 0);

		decal.AddComponent<MeshFilter>().mesh = mesh;
		MeshRenderer renderer = decal.AddComponent<MeshRenderer>();
		renderer.material = template.Material != null ? template.Material : s_material;

		s_decals.Add(decal);
		return decal;
	}
}
