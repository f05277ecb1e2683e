/*
 * Builds Unity meshes from code, merges existing mesh filters into one object per material name,
 * pulls the corners of neighbouring hex sectors together, and packs vectors, colors and
 * quaternions into float arrays and back. Each builder either returns a new Mesh, fills a caller's
 * Mesh passed by ref, or writes into caller-owned arrays at given offsets so that many shapes
 * share one buffer. Create3DHexSubDivision places many prisms through Create3DTri, which reads the
 * static reference tables and the fixed 15-vertex, 21-index layout. CombineHexMeshes and WeldHex
 * rely on every sector's MeshInfo having the 7-vertex, 18-index hexagon layout that
 * CreateHexMeshInfo produces.
 */
using UnityEngine;
using System.Collections.Generic;
using metaMap.zone;

public static class MeshUtils
{
	#region Settings

	/// <summary>
	/// X offset of the two back corners of the reference triangle. With z at -0.5, each corner lies
	/// at distance 1 from the origin (0.866² + 0.5² ≈ 1), so the three corners form an equilateral
	/// triangle inscribed in the unit circle. Create3DHexSubDivision also uses it to space its
	/// columns.
	/// </summary>
	private const float THETA = 0.866f;
	/// <summary>
	/// Reciprocal of THETA (1 / 0.866 ≈ 1.1547). Create3DTri multiplies the z-derived v coordinate
	/// by it.
	/// </summary>
	private const float THETA_RECIPROCAL = 1.1547344f;
	/// <summary>
	/// One prism needs 3 cap vertices plus 4 vertices for each of its 3 walls (3 + 12 = 15).
	/// REF_TRI_NORMALS has exactly that many entries, and Create3DTri writes slots vi to vi+14.
	/// </summary>
	public const int NUM_TRI_VERTS = 15;		//DO NOT MODIFY THIS - it is treated as a constant
	/// <summary>
	/// Seven triangles of 3 indices each: one for the cap and two for each wall, as listed in
	/// REF_TRI_INDICES.
	/// </summary>
	public const int NUM_TRI_INDICES = 21;		//DO NOT MODIFY THIS - it is treated as a constant
	
	/// <summary>
	/// Corners of the unit prism. Entries 0-2 sit at y 0 and entries 3-5 are the same corners at y
	/// -1. Create3DTri scales these by (radius, height, radius), so height sets how far the second
	/// set lies below the cap.
	/// </summary>
	static readonly Vector3[] REF_TRI_POSITIONS = new Vector3[]
	{
		new Vector3( 0f,      0f, 1f),
		new Vector3( THETA,   0f, -0.5f),
		new Vector3(-THETA,   0f, -0.5f),
		new Vector3( 0f,     -1f, 1f),
		new Vector3( THETA,  -1f, -0.5f),
		new Vector3(-THETA,  -1f, -0.5f),
	};
	
	/// <summary>
	/// One normal per slot of the 15-vertex layout. Slots 0-2 (the cap) face up. Each following
	/// group of four slots gets its wall's outward direction, found by crossing the edge direction
	/// with up. For example, the edge from corner 0 to corner 1 gives a normal pointing toward +x
	/// and +z. Slots 7-10 use back because that edge runs along x at z -0.5.
	/// </summary>
	static readonly Vector3[] REF_TRI_NORMALS = new Vector3[]
	{
		Vector3.up,		Vector3.up,			Vector3.up,
		Vector3.Cross(Vector3.Normalize(REF_TRI_POSITIONS[1] - REF_TRI_POSITIONS[0]), Vector3.up),
		Vector3.Cross(Vector3.Normalize(REF_TRI_POSITIONS[1] - REF_TRI_POSITIONS[0]), Vector3.up),
		Vector3.Cross(Vector3.Normalize(REF_TRI_POSITIONS[1] - REF_TRI_POSITIONS[0]), Vector3.up),
		Vector3.Cross(Vector3.Normalize(REF_TRI_POSITIONS[1] - REF_TRI_POSITIONS[0]), Vector3.up),
		Vector3.back,		Vector3.back,		Vector3.back,		Vector3.back,
		Vector3.Cross(Vector3.Normalize(REF_TRI_POSITIONS[0] - REF_TRI_POSITIONS[2]), Vector3.up),
		Vector3.Cross(Vector3.Normalize(REF_TRI_POSITIONS[0] - REF_TRI_POSITIONS[2]), Vector3.up),
		Vector3.Cross(Vector3.Normalize(REF_TRI_POSITIONS[0] - REF_TRI_POSITIONS[2]), Vector3.up),
		Vector3.Cross(Vector3.Normalize(REF_TRI_POSITIONS[0] - REF_TRI_POSITIONS[2]), Vector3.up)
	};
	
	/// <summary>
	/// Triangles over the 15-slot layout, counted from the prism's first vertex. Create3DTri adds
	/// vi to each entry. The first row is the cap, and each later pair of rows covers one wall's
	/// four slots (3-6, 7-10, 11-14).
	/// </summary>
	static readonly int[] REF_TRI_INDICES = new int[]
	{
		0,  1,  2,
		4,  3,  5,
		4,  5,  6,
		8,  7,  9,
		8,  9,  10,
		12, 11, 13,
		12, 13, 14,
	};

	/// <summary>
	/// Half turn about the y axis. Create3DHexSubDivision gives it to every other cell so that
	/// neighbouring triangles point in opposite directions and tile.
	/// </summary>
	static Quaternion QUAT_180 = Quaternion.AngleAxis(180, Vector3.up);
	#endregion
	
	#region Combining
	/// <summary>
	/// Collects the MeshFilters on every given object and on all of its descendants, then merges
	/// them through CombineMeshFilters.
	/// </summary>
	public static GameObject CombineMesh(List<GameObject> gameObjects)
	{
		List<MeshFilter> meshList = new List<MeshFilter>();
		foreach( GameObject go in gameObjects)
		{
			meshList.AddRange( go.GetComponentsInChildren<MeshFilter>());
		}
		
		return CombineMeshFilters( meshList);
	}
	
	public static GameObject CombineMeshFilters(List<MeshFilter> meshList)
	{
		return CombineMeshFilters(meshList.ToArray());
	}
	
	/// <summary>
	/// Groups the filters by their renderer's material name, skipping filters without a shared
	/// mesh. Builds a new parent object with one child per name, and each child holds the merged
	/// mesh of its group. Grouping goes by name only, so two materials with the same name end up in
	/// one child. The child takes its material, layer and tag from the first filter in its group.
	/// An empty input returns the parent with no children.
	/// </summary>
	public static GameObject CombineMeshFilters(MeshFilter[] meshList)
	{
		Dictionary<string, List<MeshFilter>> materialDict = new Dictionary<string, List<MeshFilter>>();
		
		foreach( MeshFilter mesh in meshList)
		{
			if (mesh.sharedMesh != null)
			{
				string materialName = mesh.renderer.material.name;
				if (!materialDict.ContainsKey(materialName))
				{
					materialDict.Add( materialName, new List<MeshFilter>());
				}
				materialDict[materialName].Add( mesh);
			}
		}
		
		GameObject go = new GameObject("OptimizedObject");
		foreach( KeyValuePair<string, List<MeshFilter>> pair in materialDict)
		{
			// Each list is created together with its first filter, so its count is at least one
			// here.
			if (pair.Value.Count > 0)
			{
				MeshFilter mf = pair.Value[0];
				GameObject child = new GameObject(pair.Key);
				child.transform.parent = go.transform;
				// The renderer has to exist before the material is assigned through
				// filter.renderer below.
				child.AddComponent<MeshRenderer>();
				child.layer = mf.gameObject.layer;
				child.tag = mf.gameObject.tag;
				MeshFilter filter = child.AddComponent<MeshFilter>();
				filter.renderer.material = mf.renderer.material;
				filter.mesh = CombineMeshFilterList( pair.Value);
			}
		}
		
		return go;
	}
	
	/// <summary>
	/// Merges every filter's mesh into one new mesh. Each filter's localToWorldMatrix is baked into
	/// its vertices, so the result is in world space. Passing true merges all submeshes into a
	/// single one. For example, two cubes at x 0 and x 5 give one mesh whose vertices already sit
	/// at those positions, so the object that holds it needs an identity transform to draw them in
	/// place.
	/// </summary>
	public static Mesh CombineMeshFilterList(List<MeshFilter> meshFilterList)
	{
		Mesh mesh = new Mesh();
		
		CombineInstance[] combiners = new CombineInstance[meshFilterList.Count];
		for (int i = 0; i < meshFilterList.Count; i++)
		{
			combiners[i].mesh = meshFilterList[i].mesh;
			combiners[i].transform = meshFilterList[i].transform.localToWorldMatrix;
		}
		
		mesh.CombineMeshes(combiners, true);
		
		return mesh;
	}
	#endregion
	
	#region CreateMesh
	/// <summary>
	/// Same ring with both UV channels spanning (0,0) to (1,1).
	/// </summary>
	public static Mesh CreateCircle(float radius, float thickness, int segments)
	{
		return CreateCircle(radius, thickness, segments, Vector2.zero, Vector2.one, Vector2.zero, Vector2.one);
	}
	
	/// <summary>
	/// Builds a flat ring in the XZ plane around the origin, where radius measures to the middle of
	/// the band. Radius 10 with thickness 2 gives an inner edge at 9 and an outer edge at 11. Each
	/// segment has its own four vertices (inner start, inner end, outer start, outer end) and
	/// shares none with its neighbours, so each can carry its own v range. No normals are set.
	/// </summary>
	public static Mesh CreateCircle(float radius, float thickness, int segments, Vector2 startUV1, Vector2 endUV1, Vector2 startUV2, Vector2 endUV2)
	{
		var vertices = new Vector3[4 * segments];
		
		// The full circle is split evenly: 2π divided by segments. With 4 segments each slice is
		// 90°. Angles run from +z toward +x because x uses sin and z uses cos.
		float sliceAngle = Mathf.PI / segments * 2.0f;
		float innerRadius = radius - thickness / 2.0f;
		float outerRadius = radius + thickness / 2.0f;
		int vert = 0;
		
		for (int i = 0; i < segments; i++) 
		{
			Vector3 vecI0 = new Vector3(innerRadius * Mathf.Sin(i * sliceAngle), 0, innerRadius * Mathf.Cos(i * sliceAngle));
			Vector3 vecI1 = new Vector3(innerRadius * Mathf.Sin((i+1) * sliceAngle), 0, innerRadius * Mathf.Cos((i+1) * sliceAngle));
			Vector3 vecO0 = new Vector3(outerRadius * Mathf.Sin(i * sliceAngle), 0, outerRadius * Mathf.Cos(i * sliceAngle));
			Vector3 vecO1 = new Vector3(outerRadius * Mathf.Sin((i+1) * sliceAngle), 0, outerRadius * Mathf.Cos((i+1) * sliceAngle));
			
			vertices[vert++] = vecI0;
			vertices[vert++] = vecI1;
			vertices[vert++] = vecO0;
			vertices[vert++] = vecO1;
		}
		
		var uvs = new Vector2[4 * segments];
		
		// v rises by (end.y - start.y) / segments per segment and starts at 0 for the first
		// segment, whatever the value of startUV1.y. With a span of 1 and 4 segments, segment 2
		// covers v 0.5 to 0.75. u is start.x on the inner edge and end.x on the outer edge.
		float yScale = (endUV1.y - startUV1.y) / segments;
		int num = 0;
		for (int i = 0; i < uvs.Length; i += 4)
		{
			uvs[i]     = new Vector2(startUV1.x, yScale * (num + 0));
			uvs[i + 1] = new Vector2(startUV1.x, yScale * (num + 1));
			uvs[i + 2] = new Vector2(endUV1.x,   yScale * (num + 0));
			uvs[i + 3] = new Vector2(endUV1.x,   yScale * (num + 1));
			num++;
		}
		
		// The second channel is built the same way from the second pair of bounds. The loop bound
		// reads uvs.Length, which equals the length of uv1s.
		var uv1s = new Vector2[4 * segments];
		
		yScale = (endUV2.y - startUV2.y) / segments;
		num = 0;
		for (int i = 0; i < uvs.Length; i += 4)
		{
			uv1s[i]     = new Vector2(startUV2.x, yScale * (num + 0));
			uv1s[i + 1] = new Vector2(startUV2.x, yScale * (num + 1));
			uv1s[i + 2] = new Vector2(endUV2.x,   yScale * (num + 0));
			uv1s[i + 3] = new Vector2(endUV2.x,   yScale * (num + 1));
			num++;
		}
		
		// Two triangles per segment over its four vertices: (inner0, inner1, outer0) and (outer0,
		// inner1, outer1). num steps by 4 to reach the next segment's block.
		var triangles = new int[6 * segments];
		num = 0;
		for (int i = 0; i < triangles.Length; i += 6)
		{
			triangles[i]     = num;
			triangles[i + 1] = num + 1;
			triangles[i + 2] = num + 2;
			triangles[i + 3] = num + 2;
			triangles[i + 4] = num + 1;
			triangles[i + 5] = num + 3;
			num += 4;
		}
		
		var mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.uv2 = uv1s;
		mesh.triangles = triangles;
		
		return mesh;
	}
	
	/// <summary>
	/// Builds a fan in the XZ plane from the origin (vertex 0) from angleStart to angleEnd degrees.
	/// It uses segments + 2 vertices: the centre plus segments + 1 rim points, so both edge angles
	/// get a point. For example, 0 to 90 with 2 segments puts rim points at 0°, 45° and 90°,
	/// measured from +z toward +x.
	/// </summary>
	public static Mesh CreatePieSlice(float radius, float angleStart, float angleEnd, int segments)
	{
		var numPoints = segments + 2;
		
		var vertices = new Vector3[numPoints];
		var normals = new Vector3[numPoints];
		
		float radStart = Mathf.Deg2Rad * angleStart;
		float radEnd   = Mathf.Deg2Rad * angleEnd;
		float angleDiff = (radEnd - radStart);
		float angleSlice = angleDiff / segments;
		
		vertices[0] = Vector3.zero;
		for (int i = 1; i < numPoints; i++)
		{
			vertices[i] = new Vector3(radius * Mathf.Sin((i - 1) * angleSlice + radStart), 0, radius * Mathf.Cos((i - 1) * angleSlice + radStart));
			normals[i]  = Vector3.up;
		}
		
		var uvs = new Vector2[numPoints];
		// The centre maps to the middle of the texture.
		uvs[0] = Vector2.one * 0.5f;
		for (int i = 1; i <= segments; i++)
		{
			uvs[i + 1] = new Vector2(Mathf.Sin(i * angleSlice), Mathf.Cos(i * angleSlice));
		}
		
		// Triangle k is (0, k+1, k+2), joining the centre to two consecutive rim points.
		var triangles = new int[3 * segments];
		int num = 0;
		for (int i = 0; i < triangles.Length; i += 3)
		{
			triangles[i]     = 0;
			triangles[i + 1] = num + 1;
			triangles[i + 2] = num + 2;
			num += 1;
		}
		
		var mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.uv = uvs;
		mesh.triangles = triangles;
		return mesh;
	}
	
	/// <summary>
	/// Builds a flat quad in the XZ plane, centred on the origin and facing +y, with width along x
	/// and height along z. Its two triangles share the diagonal between vertices 2 and 1.
	/// </summary>
	public static Mesh CreateQuad(float width, float height) 
	{
		// Create a quad mesh.
		float w = width / 2.0f;
		float h = height / 2.0f;
		Vector3[] verts = new Vector3[]
		{
			new Vector3(-w, 0,  h),
			new Vector3( w, 0,  h),
			new Vector3(-w, 0, -h),
			new Vector3( w, 0, -h)
		};
		
		// u follows z and v follows x. Corner (-w, h) maps to (1,0), (w, h) to (1,1), (-w, -h) to
		// (0,0) and (w, -h) to (0,1).
		Vector2[] uv = new Vector2[]
		{
			Vector2.right,
			Vector2.one,
			Vector2.zero,
			Vector2.up
		};
		
		Vector3[] norms = new Vector3[]
		{
			Vector3.up,
			Vector3.up,
			Vector3.up,
			Vector3.up
		};
		
		int[] tris = new int[]
		{
			// Lower left triangle.
			2, 0, 1,
			// Upper right triangle.   						
			2, 1, 3
		};
		
		return new Mesh()
		{
			vertices = verts,
			uv = uv,
			normals = norms,
			triangles = tris
		};
	}
	
	/// <summary>
	/// Builds a tube along sampled points. Each sample gets a ring of iRadialSegments + 1 vertices,
	/// placed by that sample's position and rotation. Neighbouring rings are then joined with two
	/// triangles per segment. The extra vertex repeats the first ring point, so the seam can take
	/// the top of the UV range instead of wrapping back to 0. splineRotations needs at least as
	/// many entries as splinePositions. Fewer than two samples returns null.
	/// </summary>
	public static Mesh CreateSplineMesh(Vector3[] splinePositions, Quaternion[] splineRotations, float radius, int iRadialSegments)
	{	
		if (splinePositions == null || splinePositions.Length < 2)
		{
			return null;
		}
		
		int vertArrayLength = (iRadialSegments + 1) * splinePositions.Length;
		
		Vector3[] vertices = new Vector3[vertArrayLength];
		Vector3[] normals = new Vector3[vertArrayLength];
		Vector2[] uvs = new Vector2[vertArrayLength];
		Color[] colors = new Color[vertArrayLength];
		int[] triangles = new int[iRadialSegments * splinePositions.Length * 6];
		
		float sliceAngle = Mathf.PI / iRadialSegments * 2.0f;
		//Build our reference vertices for a flat disc
		Vector3[] referenceVerts = new Vector3[iRadialSegments];
		for (int i = 0; i < iRadialSegments; i++)
		{
			// The reference ring lies in the local XY plane, so each rotation's z axis is the
			// direction the tube runs at that sample.
			referenceVerts[i] = new Vector3(Mathf.Cos(sliceAngle * i) * radius, Mathf.Sin(sliceAngle * i) * radius, 0);
		}

		int currentVertex = 0;
		int currentUV = 0;
		int currentTriangle = 0;
		// deltaU steps the second UV component from 0 at the first sample to 1 at the last. deltaV
		// steps the first component from 0 to 1 around the ring. With 5 samples and 8 segments,
		// sample 2 gets 0.5 in the second component and ring vertex 4 gets 0.5 in the first.
		float deltaU = 1.0f / (splinePositions.Length - 1);
		float deltaV = 1.0f / (iRadialSegments);

		for (int currentDisc = 0; currentDisc < splinePositions.Length; currentDisc++)
		{
			Matrix4x4 discTransform = Matrix4x4.TRS(splinePositions[currentDisc], splineRotations[currentDisc], Vector3.one);
			for (int i = 0; i <= iRadialSegments; i++)
			{	
				// i % iRadialSegments maps the last ring index back to point 0, which creates the
				// duplicated seam vertex.
				vertices[currentVertex++] = discTransform.MultiplyPoint(referenceVerts[i % iRadialSegments]);
				uvs[currentUV++] = new Vector2(deltaV * i, deltaU * currentDisc);	
			}
		}
		
		// Vertices per ring, so ring k starts at k * discCount.
		int discCount = iRadialSegments + 1;
		for (int disc = 0; disc < splinePositions.Length - 1; disc++)
		{
			int currentDiscStart = discCount * disc;
			int nextDiscStart = currentDiscStart + discCount;
			for (int i = 0; i < iRadialSegments; i++)
			{
				int topLeft = i + currentDiscStart;
				int bottomLeft = i + nextDiscStart;
				// Since i + 1 is at most iRadialSegments, which is less than discCount, the modulo
				// never wraps. The last quad therefore reaches the duplicated seam vertex instead
				// of vertex 0.
				int topRight = ((i+1)%discCount) + currentDiscStart;
				int bottomRight = ((i+1)%discCount) + nextDiscStart;
				triangles[currentTriangle++] = topLeft;
				triangles[currentTriangle++] = bottomLeft;
				triangles[currentTriangle++] = topRight;

				triangles[currentTriangle++] = topRight;
				triangles[currentTriangle++] = bottomLeft;
				triangles[currentTriangle++] = bottomRight;
			}
		}
		
		// Every vertex gets white and an up normal, wherever it sits on the tube.
		for (int i = 0; i < vertArrayLength; i++)
		{
			colors[i] = Color.white;	
			normals[i] = Vector3.up;
		}
		
		return new Mesh()
		{
			vertices  = vertices,
			normals   = normals,
			colors    = colors,
			uv        = uvs,
			triangles = triangles
		};
	}
	
	/// <summary>
	/// Fills the caller's mesh with a hexagon cap fan and six side walls, 31 vertices in all. The
	/// transform scales everything uniformly by radius, so heights are also in radius units. The
	/// cap sits at y -heightPerStack*numStacks and the walls rise to y 0. For example, radius 2,
	/// heightPerStack 0.5 and numStacks 2 put the cap 1 local unit, or 2 world units, below center.
	/// With numStacks 0 only the 18 cap indices are written.
	/// </summary>
	public static void Create3DHex(Vector3 center, Quaternion rotation, float radius, float heightPerStack, int numStacks, ref Mesh mesh)
	{
		//create a hex prism with the specified radius and heightRadius
		//create the hex
		
		int numVertices = 6*5+1;
		Vector3[] verts = new Vector3[numVertices];
		Vector3[] normals = new Vector3[numVertices];
		Vector2[] uvs = new Vector2[numVertices];
		int[] indices = new int[numStacks > 0 ? 6*3*3 : 6*3];
		
		//Create Transform for our object so we can directly translate local space into world space
		Matrix4x4 trans = Matrix4x4.TRS(center, rotation, Vector3.one * radius);
		
		//Create center vertex
		float halfHeight = heightPerStack * numStacks;
		verts[0] = trans.MultiplyPoint(new Vector3(0, -halfHeight, 0));
		
		// i runs from 0 to 6 and writes slots 1-7. The seventh point (360°) lands in slot 7, which
		// the wall loop below overwrites.
		for (int i = 0, vertIndex = 1; i <= 6; i++, vertIndex++)
		{
			float angle = MathExtensions.Deg2Rad * 60 * i;
			float a = Mathf.Cos(angle);
			float b = Mathf.Sin(angle);
			verts[vertIndex] = new Vector3(a, -halfHeight, b);
			verts[vertIndex] = trans.MultiplyPoint(verts[vertIndex]);
		}
		
		for (int stack = 1; stack <= 6; stack++)
		{
			// The wall for stack s uses slots 2s+5 and 2s+6 at cap height, and slots 2s+17 and
			// 2s+18 at y 0. s = 1 fills 7, 8, 19 and 20; s = 6 fills 17, 18, 29 and 30, the last
			// slot. The edges run from 60°-120° for s = 1 to 360°-420° (the same as 0°-60°) for s
			// = 6.
			int vertIndex = stack * 2;
			float angleLower = MathExtensions.Deg2Rad * 60 * stack;
			float a = Mathf.Cos(angleLower);
			float b = Mathf.Sin(angleLower);
			Vector3 current = new Vector3(a, -halfHeight, b);
			current = trans.MultiplyPoint(current);
			Vector3 currentHigh = new Vector3(a, 0, b);
			currentHigh = trans.MultiplyPoint(currentHigh);
			
			float angleHigh = MathExtensions.Deg2Rad * 60 * (stack + 1);
			float c = Mathf.Cos(angleHigh);
			float d = Mathf.Sin(angleHigh);
			Vector3 next = new Vector3(c, -halfHeight, d);
			next = trans.MultiplyPoint(next);
			Vector3 nextHigh = new Vector3(c, 0, d);
			nextHigh = trans.MultiplyPoint(nextHigh);
			
			verts[vertIndex+5] = current;
			verts[vertIndex+6] = next;
			verts[vertIndex+17]= currentHigh;
			verts[vertIndex+18]= nextHigh;
		}
		
		// i_ carries over from this loop into the next one. After the seven cap normals it stands
		// at 7, the first wall slot.
		int i_ = 0;
		for (; i_ < 7; i_++)
		{
			normals[i_] = Vector3.Normalize(trans.MultiplyVector(new Vector4(0, 1, 0, 0)));
		}
		// Each pass gives a wall's lower pair (i_, i_+1) and its upper pair 12 slots later the
		// horizontal normal Cross(up, edge); an edge along -x yields +z. i_ then advances by 2 to
		// the next wall.
		for (int i = 0; i < 6; i++)
		{
			Vector3 v = Vector3.Normalize(verts[i_ + 1] - verts[i_]);
			Vector3 n = Vector3.Cross(Vector3.up, v);
			normals[i_] = n;
			normals[i_+1] = n;
			normals[i_+12] = n;
			normals[i_+13] = n;
			i_ += 2;
		}
		
		// Cap fan: triangles (0, i, i+1) for i from 1 to 5, then (0, 6, 1) to close the ring, 18
		// indices in all.
		int index = 0;
		for (int i = 1; i < 6; i++)
		{
			indices[index++] = 0;
			indices[index++] = i;
			indices[index++] = i + 1;
		}
		indices[index++] = 0;
		indices[index++] = 6;
		indices[index++] = 1;
		
		if (numStacks != 0)
		{
			// i takes the values 7, 9, …, 17, one per wall. Each wall gets two triangles joining
			// its lower pair (i, i+1) to its upper pair (i+12, i+13). These 36 indices plus the
			// cap's 18 fill the 54-entry array sized for numStacks above 0.
			for (int i = 7; i < 18; i+= 2)
			{
				indices[index++] = i;
				indices[index++] = i + 12;
				indices[index++] = i + 13;
				
				indices[index++] = i;
				indices[index++] = i + 13;
				indices[index++] = i + 1;
			}
		}
		
		// The cap corners form a hexagon inside the unit square around (0.5, 0.5). Wall slots copy
		// these corner UVs.
		uvs[0] = new Vector2(0.5f, 0.5f);
		uvs[1] = new Vector2(0f, 0.5f);
		uvs[2] = new Vector2(0.25f, 1f);
		uvs[3] = new Vector2(0.75f, 1f);
		uvs[4] = new Vector2(1f, 0.5f);
		uvs[5] = new Vector2(0.75f, 0f);
		uvs[6] = new Vector2(0.25f, 0f);
		uvs[7] = uvs[1];
		uvs[8] = uvs[2];
		uvs[9] = uvs[2];
		uvs[10] = uvs[3];
		uvs[11] = uvs[3];
		uvs[12] = uvs[4];
		uvs[13] = uvs[4];
		uvs[14] = uvs[5];
		uvs[NUM_TRI_VERTS] = uvs[5];
		uvs[16] = uvs[6];
		uvs[17] = uvs[6];
		uvs[18] = uvs[1];
		uvs[19] = uvs[1];
		uvs[20] = uvs[2];
		uvs[NUM_TRI_INDICES] = uvs[2];
		uvs[22] = uvs[3];
		uvs[23] = uvs[3];
		uvs[24] = uvs[4];
		uvs[25] = uvs[4];
		uvs[26] = uvs[5];
		uvs[27] = uvs[5];
		uvs[28] = uvs[6];
		uvs[29] = uvs[6];
		uvs[30] = uvs[1];
		Color[] colors = new Color[numVertices];
		for (int i = 0; i < numVertices; i++)
		{
			colors[i] = Color.white;
		}
		
		mesh.vertices = verts;
		mesh.normals = normals;
		mesh.uv = uvs;
		mesh.colors = colors;
		mesh.SetIndices(indices, MeshTopology.Triangles, 0);
	}
	
	/// <summary>
	/// Writes one triangular prism into caller-owned arrays, starting at vertex offset vi and index
	/// offset ii. The arrays must hold at least vi+15 vertices and ii+21 indices. The transform
	/// applies scale (radius, height, radius), then rotation, then moves to center, so the cap lies
	/// at center's height and the far edge lies height below it.
	/// </summary>
	public static void Create3DTri(Vector3 center, Quaternion rotation, float radius, float height, 
		ref Vector3[] verts, ref Vector3[] normals, ref Vector2[] uvs, int vi, 
		ref int[] indices, int ii)
	{
		Matrix4x4 trans = Matrix4x4.TRS(center, rotation, new Vector3(radius, height, radius));
		Vector3[] lowerVertsTrans = new Vector3[3];
		Vector3[] upperVertsTrans = new Vector3[3];
		for (int i = 0; i < 3; i++)
		{
			lowerVertsTrans[i] = trans.MultiplyPoint(REF_TRI_POSITIONS[i]);
			upperVertsTrans[i] = trans.MultiplyPoint(REF_TRI_POSITIONS[i+3]);
		}
		
		//Move the lower verts to their final place
		verts[vi]= verts[vi+3] = verts[vi+12] = lowerVertsTrans[0];
		verts[vi+1] = verts[vi+4] = verts[vi+7] = lowerVertsTrans[1];
		verts[vi+2] = verts[vi+8] = verts[vi+11] = lowerVertsTrans[2];
		
		//Move the upper verts to their final place
		verts[vi+5] = verts[vi+14] = upperVertsTrans[0];
		verts[vi+6] = verts[vi+9] = upperVertsTrans[1];
		verts[vi+10] = verts[vi+13] = upperVertsTrans[2];
		//UVs
		for (int i = 0; i < NUM_TRI_VERTS; i++)
		{
			// UVs come from world x and z after the transform, so neighbouring prisms sample one
			// continuous texture. u = x + 0.5 and v = z / 0.866 + 0.5. A vertex at x 0.1, z 0.2
			// gets u 0.6 and v ≈ 0.731.
			Vector2 tempUV = new Vector2(verts[vi + i].x, verts[vi + i].z);
			tempUV.y *= THETA_RECIPROCAL;
			tempUV.x += 0.5f;
			tempUV.y += 0.5f;
			uvs[vi + i] = tempUV;
		}
		//Indices
		for (int i = 0; i < NUM_TRI_INDICES; i++)
		{
			// The reference indices count from the prism's first vertex. Adding vi moves them into
			// the shared buffer.
			indices[ii+i] = REF_TRI_INDICES[i] + vi;
		}
		//Normals
		for (int i = 0; i < NUM_TRI_VERTS; i++)
		{
			// MultiplyVector applies both rotation and scale and the result is not normalised. A
			// wall normal comes out with length radius and the cap normal with length height.
			normals[vi + i] = trans.MultiplyVector(REF_TRI_NORMALS[i]);
		}
	}
	
	/// <summary>
	/// Clears the mesh and tiles a hexagon-shaped patch of grid cells with prisms from Create3DTri.
	/// The grid is columns u by rows v, and each cell owns a fixed block of 15 vertices and 21
	/// indices. The counters advance for every cell, including skipped ones, so a skipped cell's
	/// block stays at its default values.
	/// </summary>
	public static void Create3DHexSubDivision(float height, int numSubDivisions, ref Mesh mesh)
	{
		mesh.Clear();
		
		int subDivisionWidth = numSubDivisions * 4 - 1;			// 11 wide for 3 subdivisions and 3 for 1 subdivision
		int subDivisionHeight = numSubDivisions * 2;			// 6 high for 3 subdivisions and 2 for 1 subdivision
		
		// Worked size: 3 subdivisions give 11 × 6 = 66 cells, which is 990 vertices and 1386
		// indices.
		Vector3[] verts = new Vector3[subDivisionWidth * subDivisionHeight * NUM_TRI_VERTS];
		Vector3[] normals = new Vector3[subDivisionWidth * subDivisionHeight * NUM_TRI_VERTS];
		Vector2[] uvs = new Vector2[subDivisionWidth * subDivisionHeight * NUM_TRI_VERTS];
		Color[] colors = new Color[subDivisionWidth * subDivisionHeight * NUM_TRI_VERTS];
		int[] indices = new int[subDivisionWidth * subDivisionHeight * NUM_TRI_INDICES];
		
		int vertCounter = 0;
		int indexCounter = 0;
		
		float normalizedWidth = 0.289f / numSubDivisions;							// = 0.577/2 = 1.154/4 = 0.2886666666675 for 4 widths
		float height60Deg = normalizedWidth * THETA;								// 0.866025 = 0.5 /0.5773502691896258
		float rightOffset = normalizedWidth * 0.5f;
		
		// Columns run symmetrically about 0: width 11 gives u from -5 to 5. Rows run from
		// -height/2 to height/2 - 1: height 6 gives v from -3 to 2.
		for (int u = -subDivisionWidth / 2; u <= subDivisionWidth / 2; u++)
		{
			bool isWidthOdd = IsOdd(u);
			for (int v = -subDivisionHeight / 2; v < subDivisionHeight / 2; v++, vertCounter += NUM_TRI_VERTS, indexCounter += NUM_TRI_INDICES)
			{
				float fu = Mathf.Abs(u);
				float fv = Mathf.Abs(v + 0.5f);
				// This test is equivalent to skipping a cell when |u| + |v + 0.5| ≥ 2n, which
				// keeps a hexagon. With n = 3 in column u = 5, rows 0 and -1 are kept (5.5 < 6),
				// while rows 1 and -2 are skipped (6.5). With n = 1 every one of the six cells is
				// kept.
				if (fu - (numSubDivisions - fv) >= numSubDivisions)
				{
					continue;
				}
				
				//Determine if we need to offset the height based on width and height
				//Determine direction based on height and odd/even width
				bool isHeightOdd = IsOdd(v);
				// Even columns start half a width up and odd columns start at 0. The sign flips on
				// odd rows. Rows above 0 move one full width up and rows below -1 one width down,
				// and then every cell moves half a width up. Trace for u = 0, v = 1: 0.5w, then
				// -0.5w, then +w gives 0.5w, then +0.5w gives w, so z = 1·w + w = 2w.
				float heightOffset = isWidthOdd ? 0f : rightOffset;
				heightOffset *= isHeightOdd ? -1 : 1;
				if (v > 0)
				{
					heightOffset += normalizedWidth;
				}
				else if (v < -1)
				{
					heightOffset -= normalizedWidth;
				}
				heightOffset += rightOffset;
				
				//Create our center
				Vector3 triCenter = new Vector3(u * height60Deg, 0, v * normalizedWidth + heightOffset);
				// When column and row parity differ the cell keeps the identity rotation;
				// otherwise it gets a half turn, so neighbours alternate. u = 0, v = 1 has
				// different parities, so identity.
				Quaternion triRotation = isWidthOdd != isHeightOdd ? Quaternion.identity : QUAT_180;
				//Create tri at center
				Create3DTri(triCenter, triRotation, normalizedWidth, height, ref verts, ref normals, ref uvs, vertCounter, ref indices, indexCounter);
			}
		}
		
		for (int i = 0; i < colors.Length; i++)
		{
			colors[i] = Color.white;
		}
		
		mesh.vertices = verts;
		mesh.normals = normals;
		mesh.uv = uvs;
		mesh.SetIndices(indices, MeshTopology.Triangles, 0);
	}
	
	/// <summary>
	/// In C#, % keeps the sign of the dividend, so -3 % 2 is -1. Testing != 0 rather than == 1
	/// keeps negative values correct.
	/// </summary>
	public static bool IsOdd(int value)
	{
	   return(value % 2 != 0);
	}
	
	/// <summary>
	/// Writes one flat hexagon fan into caller-owned arrays at the given offsets. It then advances
	/// the vertex counter by 7 and the index counter by 18, so consecutive calls pack hexagons back
	/// to back. Vertex 0 stores center as given. The six corners are unit-circle points in the
	/// local XY plane, transformed and then normalised, so each lands at distance 1 from the world
	/// origin.
	/// </summary>
	public static void CreateHexMeshInfo(Vector3 center, Quaternion rotation, float radius, 
		ref int startVertIndex, ref int startTriangleIndex, ref Vector3[] vertices, ref Vector2[] uv0, ref int[] indices)
	{
		Matrix4x4 transformMatrix = Matrix4x4.TRS(center, rotation, Vector3.one* radius);
		
		int vertexCounter = startVertIndex;
		vertices[vertexCounter] = center;
		uv0[vertexCounter] = new Vector2(0.5f, 0.5f);
		uv0[vertexCounter+1] = new Vector2(0, 0.5f);
		uv0[vertexCounter+2] = new Vector2(0.25f, 1);
		uv0[vertexCounter+3] = new Vector2(0.75f, 1);
		uv0[vertexCounter+4] = new Vector2(1f, 0.5f);
		uv0[vertexCounter+5] = new Vector2(0.75f, 0);
		uv0[vertexCounter+6] = new Vector2(0.25f, 0);
		
		vertexCounter++;
		for (int i = 0; i < 6; i++)
		{
			vertices[vertexCounter] = new Vector3(Mathf.Cos(MathExtensions.Deg2Rad * 60f * i), Mathf.Sin(MathExtensions.Deg2Rad * 60 * i), 0);
			vertices[vertexCounter] = Vector3.Normalize(transformMatrix.MultiplyPoint(vertices[vertexCounter]));
			vertexCounter++;
		}
		
		int triangleCounter = startTriangleIndex;
		
		// Fan indices are offset by startVertIndex so they point into this hexagon's block: five
		// triangles here and one more below that closes the ring.
		for (int i = 1; i < 6; i++)
		{
			indices[triangleCounter++] = startVertIndex;
			indices[triangleCounter++] = startVertIndex + i;
			indices[triangleCounter++] = startVertIndex + i + 1;
		}
		
		indices[triangleCounter++] = startVertIndex;
		indices[triangleCounter++] = startVertIndex + 6;
		indices[triangleCounter++] = startVertIndex + 1;
		
		startTriangleIndex += 18;
		startVertIndex += 7;
	}
	
	/// <summary>
	/// Builds a quad standing on the edge from startPos to endPos. The two upper corners are each
	/// endpoint scaled away from the origin by (1 + height): startPos (0,0,1) with height 0.1
	/// becomes (0,0,1.1). Triangles (0,1,2) and (0,2,3) cover it, and the UVs go from (0,0) at
	/// startPos to (1,1) at the raised end.
	/// </summary>
	public static MeshInfo CreateBorderMeshInfo(Vector3 startPos, Vector3 endPos, Vector3 center, float height)
	{
		MeshInfo meshInfo = new MeshInfo();
		
		meshInfo.Vertex = new Vector3[4];
		meshInfo.Vertex[0] = startPos;
		meshInfo.Vertex[1] = startPos + (startPos * height);
		meshInfo.Vertex[2] = endPos + (endPos * height);
		meshInfo.Vertex[3] = endPos;
		
		meshInfo.UV0 = new Vector2[4];
		meshInfo.UV0[0] = Vector2.zero;
		meshInfo.UV0[1] = Vector2.up;
		meshInfo.UV0[2] = Vector2.one;
		meshInfo.UV0[3] = Vector2.right;
		
		meshInfo.Triangle = new int[6];
		meshInfo.Triangle[0] = 0;
		meshInfo.Triangle[1] = 1;
		meshInfo.Triangle[2] = 2;
		meshInfo.Triangle[3] = 0;
		meshInfo.Triangle[4] = 2;
		meshInfo.Triangle[5] = 3;
		
		return meshInfo;
	}
	
	/// <summary>
	/// Same hexagon as the array-filling overload, built into its own MeshInfo with one color on
	/// all seven vertices. The resulting 7 vertices and 18 indices are the sizes CombineHexMeshes
	/// and WeldHex step by.
	/// </summary>
	public static MeshInfo CreateHexMeshInfo(Vector3 center, Quaternion rotation, Color color, float radius)
	{
		MeshInfo meshInfo = new MeshInfo();
		Matrix4x4 transformMatrix = Matrix4x4.TRS(center, rotation, Vector3.one * radius);
		
		meshInfo.Vertex = new Vector3[7];
		int vertexCounter = 0;
		meshInfo.Vertex[vertexCounter] = center;
		vertexCounter++;
		for (int i = 0; i < 6; i++)
		{
			Vector3 position = new Vector3(Mathf.Cos(MathExtensions.Deg2Rad * 60f * i), Mathf.Sin(MathExtensions.Deg2Rad * 60 * i), 0);
			meshInfo.Vertex[vertexCounter] = Vector3.Normalize(transformMatrix.MultiplyPoint(position));
			vertexCounter++;
		}
		
		meshInfo.UV0 = new Vector2[7];
		meshInfo.UV0[0] = new Vector2(0.5f, 0.5f);
		meshInfo.UV0[1] = new Vector2(0, 0.5f);
		meshInfo.UV0[2] = new Vector2(0.25f, 1);
		meshInfo.UV0[3] = new Vector2(0.75f, 1);
		meshInfo.UV0[4] = new Vector2(1f, 0.5f);
		meshInfo.UV0[5] = new Vector2(0.75f, 0);
		meshInfo.UV0[6] = new Vector2(0.25f, 0);
		
		meshInfo.Color = new Color[7];
		meshInfo.Color[0] = color;
		meshInfo.Color[1] = color;
		meshInfo.Color[2] = color;
		meshInfo.Color[3] = color;
		meshInfo.Color[4] = color;
		meshInfo.Color[5] = color;
		meshInfo.Color[6] = color;
		
		meshInfo.Triangle = new int[18];
		
		int triangleCounter = 0;
		for (int i = 1; i < 6; i++)
		{
			meshInfo.Triangle[triangleCounter++] = 0;
			meshInfo.Triangle[triangleCounter++] = i;
			meshInfo.Triangle[triangleCounter++] = i+1;
		}
		
		meshInfo.Triangle[triangleCounter++] = 0;
		meshInfo.Triangle[triangleCounter++] = 6;
		meshInfo.Triangle[triangleCounter++] = 1;
		
		return meshInfo;
	}
	
	/// <summary>
	/// For each of the six corners (slot 0 is the centre and is skipped), this snaps to the first
	/// clean neighbour vertex within threshold. If none is found, it averages the corner with every
	/// dirty neighbour vertex within threshold, and it leaves the corner unchanged if there is none
	/// of those either. It then normalises all seven vertices and marks the source clean.
	/// Neighbours are not changed, so a sector welded earlier becomes clean and later sectors copy
	/// its corners exactly. For example, with threshold 0.05, a corner 0.01 from a clean
	/// neighbour's vertex takes that vertex's position.
	/// </summary>
	public static void WeldHex(MetaMapSector sourceSector, List<MetaMapSector> neighbors, float threshold)
	{
		// going to exclude center vertex
		List<Vector3> dirtySectorVertices = new List<Vector3>();
		List<Vector3> cleanSectorVertices = new List<Vector3>();
		//First go through neighbor vertices and see if any are near sourceSector vertices, if so adjust source
		foreach (MetaMapSector neighbor in neighbors)
		{
			if (neighbor.IsDirty)
			{
				dirtySectorVertices.AddRange(neighbor.HexMesh.Vertex);
			}
			else
			{
				cleanSectorVertices.AddRange(neighbor.HexMesh.Vertex);
			}
		}
		
		
		for (int i = 1; i < 7; i++)
		{
			bool found = false;
			//Find clean sector vertices and if we find one snap our source to it
			for (int j = 0; j < cleanSectorVertices.Count; j++)
			{
				float distance = Vector3.Distance(sourceSector.HexMesh.Vertex[i], cleanSectorVertices[j]);
				if (distance <= threshold)
				{
					sourceSector.HexMesh.Vertex[i] = cleanSectorVertices[j];
					found = true;
					break;
				}
			}
			if (found)
			{
				continue;  //If we already found one, skip the rest since they were already welded
			}
			//Not already fixed, see if there is just a neighbor to compare to
			List<Vector3> candidates = new List<Vector3>();
			candidates.Add(sourceSector.HexMesh.Vertex[i]);
			for (int j = 0; j < dirtySectorVertices.Count; j++)
			{
				float distance = Vector3.Distance(sourceSector.HexMesh.Vertex[i], dirtySectorVertices[j]);
				if (distance <= threshold)
				{
					candidates.Add(dirtySectorVertices[j]);
				}
			}
			if (candidates.Count <= 1)
			{
				continue;
			}
			// The average includes the corner itself, so a single dirty match moves it halfway:
			// (0,0,1) and (0,0.02,1) give (0,0.01,1) before normalising.
			sourceSector.HexMesh.Vertex[i] = Average(candidates);
			
		}
		//We need to Maintain roundness
		for (int i = 0; i < 7; i++)
		{
			// Normalising puts every vertex, centre included, back at distance 1 from the origin,
			// the same distance the corners are built at.
			sourceSector.HexMesh.Vertex[i] = Vector3.Normalize(sourceSector.HexMesh.Vertex[i]);
		}
		
		sourceSector.IsDirty = false;
	}
	
	/// <summary>
	/// Groups points within threshold of each seed that has not yet been absorbed and sets every
	/// member to the group's mean. Distances are measured on the snapshot of the original
	/// positions, not on the averaged values. An absorbed index is not used as a seed again but can
	/// still join a later group. Example with x positions 0, 0.1 and 0.2 and threshold 0.15: seed 0
	/// gathers {0, 0.1} and sets both to 0.05, then seed 2 gathers {0.2, 0.1} and sets both to
	/// 0.15. Every pair is compared, so time grows with the square of the count.
	/// </summary>
	public static void Weld(ref List<Vector3> vertices, float threshold)
	{
		int count = vertices.Count;
		Dictionary<int, Vector3> verticesDict = new Dictionary<int, Vector3>();
		
		for (int i = 0; i < count; i++)
		{
			verticesDict.Add(i, vertices[i]);
		}
		
		List<int> removed = new List<int>();
		for (int i = 0; i < count; i++)
		{
			if (removed.Contains(i)) continue;
			
			Dictionary<int, Vector3> checkList = new Dictionary<int, Vector3>();
			Vector3 currentVert = verticesDict[i];
			checkList.Add(i, currentVert);
			for (int j = 0; j < verticesDict.Count; j++)
			{
				if (j == i) continue;
				
				if (Vector3.Distance(currentVert, verticesDict[j]) <= threshold)
				{
					checkList.Add(j, verticesDict[j]);
				}
			}
			
			if (checkList.Count == 0) continue;
			
			Vector3 average = Average(checkList);
			foreach (int index in checkList.Keys)
			{
				removed.Add(index);
				vertices[index] = average;
			}
		}
	}

	/// <summary>
	/// Mean of the list. WeldHex calls it only with at least two entries; an empty list would give
	/// NaN components.
	/// </summary>
	private static Vector3 Average(List<Vector3> vectorList)
	{
		Vector3 average = Vector3.zero;
		foreach (Vector3 vect in vectorList)
		{
			average += vect;
		}
		return average / vectorList.Count;
	}
	
	/// <summary>
	/// Mean of the dictionary's values. Weld always passes at least the seed point.
	/// </summary>
	private static Vector3 Average(Dictionary<int, Vector3> vectorDict)
	{
		Vector3 average = Vector3.zero;
		foreach (Vector3 vect in vectorDict.Values)
		{
			average += vect;
		}
		return average / vectorDict.Count;
	}
	
	/// <summary>
	/// Reads Position as pairs of segment endpoints, which requires an even count. Each pair
	/// becomes a quad with the order raised start, start, end, raised end, where the raised edge is
	/// each point scaled by (1 + size) away from the origin. Four points give 8 vertices and 12
	/// indices. Every UVType entry writes one full quad of UVs, so there must be no more UVType
	/// entries than point pairs.
	/// </summary>
	public static Mesh CreateVerticalBorder(BorderInfo borderInfo, float size)
	{
		int numVerts = borderInfo.Position.Count;
		Vector3[] vertices = new Vector3[numVerts * 2];
		Vector2[] uvMap = new Vector2[numVerts * 2];
		int[] triangles = new int[numVerts * 3];
		
		int idx = 0;
		
		for (int i = 0; i < numVerts; i += 2)
		{
			// moved the border out to be below the structures, so we dont clip into them 
			// fixes the weird look where they meet & get really close to each other
			vertices[idx++] = borderInfo.Position[i] + (borderInfo.Position[i] * size);
			vertices[idx++] = borderInfo.Position[i];
			vertices[idx++] = borderInfo.Position[i+1];
			vertices[idx++] = borderInfo.Position[i+1] + (borderInfo.Position[i+1] * size);
		}
		
		idx = 0;
		
		for (int i = 0; i < borderInfo.UVType.Count; i++)
		{
			uvMap[idx++] = new Vector2(0,1);
			uvMap[idx++] = new Vector2(0,0);
			uvMap[idx++] = new Vector2(1,0);
			uvMap[idx++] = new Vector2(1,1);
		}
		
		idx = 0;
		
		for (int i = 0; i < vertices.Length; i += 4)
		{
			triangles[idx++] = i;
			triangles[idx++] = i+1;
			triangles[idx++] = i+2;
			
			triangles[idx++] = i;
			triangles[idx++] = i+2;
			triangles[idx++] = i+3;
		}
		
		Mesh border = new Mesh();
		border.name = "VerticalLine";
		border.vertices = vertices;
		border.uv = uvMap;
		border.SetTriangles(triangles, 0);
		
		return border;
	}
	
	/// <summary>
	/// Same pair-to-quad layout as CreateVerticalBorder, except the offset edge moves along the
	/// negated Normal of each point by size. The UVs for each quad come from one of four horizontal
	/// bands chosen by UVType. A value outside 0-3 writes nothing and does not advance idx, so the
	/// UVs of every later segment move back one quad.
	/// </summary>
	public static Mesh CreateBorder(BorderInfo borderInfo, float size)
	{
		int numVerts = borderInfo.Position.Count;
		Vector3[] vertices = new Vector3[numVerts * 2];
		Vector2[] uvMap = new Vector2[numVerts * 2];
		int[] triangles = new int[numVerts * 3];
		
		int idx = 0;
		
		for(int i = 0; i < numVerts; i += 2) 
		{
			vertices[idx++] = borderInfo.Position[i] - (borderInfo.Normal[i] * size);
			vertices[idx++] = borderInfo.Position[i];
			vertices[idx++] = borderInfo.Position[i+1];
			vertices[idx++] = borderInfo.Position[i+1] - (borderInfo.Normal[i+1] * size);
		}
		
		idx = 0;
		
		for (int i = 0; i < borderInfo.UVType.Count; i++)
		{
			switch(borderInfo.UVType[i])
			{
				case 1: // TOP line 
					uvMap[idx++] = new Vector2(0.04f, 0.755f);
					uvMap[idx++] = new Vector2(0.005f, 0.995f);
					uvMap[idx++] = new Vector2( 0.995f, 0.995f);
					uvMap[idx++] = new Vector2(0.96f, 0.755f);
					break;
				case 0: // TOP LEFT coming over
					uvMap[idx++] = new Vector2(0.005f, 0.505f);
					uvMap[idx++] = new Vector2(0.04f, 0.745f);
					uvMap[idx++] = new Vector2(0.96f, 0.745f);
					uvMap[idx++] = new Vector2(0.995f, 0.505f);
					break;
				case 2: // BOTTOM LEFT  
					uvMap[idx++] = new Vector2(0.005f, 0.255f);
					uvMap[idx++] = new Vector2(0.04f, 0.495f);
					uvMap[idx++] = new Vector2(0.995f, 0.495f);
					uvMap[idx++] = new Vector2(0.96f, 0.255f);
					break;
				case 3: // BOTTOM - UV flip for proper facing for both line textures
					uvMap[idx++] = new Vector2(0.96f, 0.245f);
					uvMap[idx++] = new Vector2(0.995f, 0.005f);
					uvMap[idx++] = new Vector2(0.04f, 0.005f);
					uvMap[idx++] = new Vector2(0.005f, 0.245f);
					break;
			}
		}	
		
		idx = 0;
		
		// Quad k covers vertices 4k to 4k+3 with triangles (0,1,2) and (0,2,3), matching the
		// edge-then-offset order above.
		for (int i = 0; i < vertices.Length; i += 4)
		{
			triangles[idx++] = i;
			triangles[idx++] = i+1;
			triangles[idx++] = i+2;
			
			triangles[idx++] = i;
			triangles[idx++] = i+2;
			triangles[idx++] = i+3;
		}
		
		Mesh border = new Mesh();
		border.name = "FlatLine";
		border.vertices = vertices;
		border.uv = uvMap;
		border.SetTriangles(triangles, 0);
		
		return border;
	}
	
	/// <summary>
	/// Concatenates every sector's hexagon into one mesh, shifting each sector's indices by the
	/// running vertex count. Sector k shifts by 7k, so the third sector's (0,1,2) becomes
	/// (14,15,16). The counters step by 7 and 18, so each sector must have exactly the layout
	/// CreateHexMeshInfo produces.
	/// </summary>
	public static Mesh CombineHexMeshes(List<MetaMapSector> sectors)
	{
		Vector3[] vertices = new Vector3[sectors.Count * 7];
		Vector2[] uvs = new Vector2[sectors.Count * 7];
		Color[] colors = new Color[sectors.Count * 7];
		int[] triangles = new int[sectors.Count * 18];
		
		int vertexCounter = 0;
		int triangleCounter = 0;
		foreach (MetaMapSector sector in sectors)
		{
			sector.HexMesh.Vertex.CopyTo(vertices, vertexCounter);
			sector.HexMesh.UV0.CopyTo(uvs, vertexCounter);
			sector.HexMesh.Color.CopyTo(colors, vertexCounter);
			for (int i = 0; i < 18; i++)
			{
				triangles[triangleCounter + i] = sector.HexMesh.Triangle[i] + vertexCounter;
			}
			vertexCounter += 7;
			triangleCounter += 18;
		}
		
		Mesh combinedMesh = new Mesh();
		combinedMesh.vertices = vertices;
		combinedMesh.uv = uvs;
		combinedMesh.colors = colors;
		combinedMesh.SetTriangles(triangles, 0);
		return combinedMesh;
	}
	
	/// <summary>
	/// Rebuilds the filter's mesh as a ribbon from sourcePos to targetPos. The vertices are
	/// relative to sourcePos, which becomes the local origin. The ribbon rises along a sine bump
	/// whose peak is sqrt(distance) / 2 at the middle. At distance 4 there are 12 segments and the
	/// middle pair (i = 6) is raised by 1. u is the distance along the ribbon divided by 4, so the
	/// texture repeats every 4 units.
	/// </summary>
	public static void UpdateFlatArc(Vector3 sourcePos, Vector3 targetPos, ref MeshFilter meshFilter)
	{
		//num segments controls the resolution, tied to distance
		int numSegments = (int)Vector3.Distance(sourcePos, targetPos) * 3;
		//Get forward vector and right vector
		Vector3 forwardVec = Vector3.Normalize(targetPos - sourcePos);
		// Half the cross product, so each side sits 0.5 from the centre line. That makes the
		// ribbon one unit wide when the direction is horizontal and narrower as it tilts.
		Vector3 rightVector = Vector3.Cross(forwardVec, Vector3.up) / 2.0f;
		
		Vector3[] verts = new Vector3[((int)numSegments + 1) * 2];
		Vector2[] uvs = new Vector2[((int)numSegments + 1) * 2];
		Color[] colors = new Color[((int)numSegments + 1) * 2];
		
		float distance = Vector3.Distance(sourcePos, targetPos);
		float maxHeight = Mathf.Sqrt(distance) / 2;
		int index = 0;
		Vector3 segmentDistance = forwardVec * distance;
		segmentDistance = segmentDistance / (float)numSegments;
		for (int i = 0; i <= numSegments; i++)
		{
			Vector3 point = segmentDistance * i;
			float dist = point.magnitude * (1/4f);
			point.y += Mathf.Sin((float)i / (float)numSegments * Mathf.PI) * maxHeight;
			colors[index] = Color.white;
			uvs[index] = new Vector2(dist, 0);
			verts[index++] = point - rightVector;
			
			colors[index] = Color.white;
			uvs[index] = new Vector2(dist,1);
			verts[index++] = point + rightVector;
		}
		
		// Both end pairs get alpha 0 while the rest stay opaque white, so alpha ramps up across
		// the first segment and down across the last.
		colors[0] = new Color(1,1,1,0);
		colors[1] = new Color(1,1,1,0);
		colors[colors.Length - 1] = new Color(1,1,1,0);
		colors[colors.Length - 2] = new Color(1,1,1,0);
		
		// Quad i joins vertex pairs i and i+1 with the triangles (2i, 2i+1, 2i+3) and (2i, 2i+3,
		// 2i+2).
		int[] tris = new int[(int)numSegments*6];
		index = 0;
		for (int i = 0; i < numSegments; i++)
		{
			int topLeft = i * 2;
			tris[index++] = topLeft;
			tris[index++] = topLeft + 1;
			tris[index++] = topLeft + 3;
			
			tris[index++] = topLeft;
			tris[index++] = topLeft + 3;
			tris[index++] = topLeft + 2;
		}
		
		// Clearing first drops the old triangles, so a new vertex count cannot conflict with
		// indices that still point at the previous vertices.
		meshFilter.mesh.Clear();
		meshFilter.mesh.vertices = verts;
		meshFilter.mesh.uv = uvs;
		meshFilter.mesh.colors = colors;
		meshFilter.mesh.SetIndices(tris, MeshTopology.Triangles, 0);
	}
	
	/// <summary>
	/// Builds, in screen coordinates on the XY plane, a ring around A followed by a two-part line
	/// from the ring's edge through B to C. The ring uses numSegments quads, and the line adds 6
	/// vertices: 2 where it leaves the ring, 2 at B and 2 at C. That gives (numSegments + 3) * 2
	/// vertices in all. The mesh is cleared and refilled on each call.
	/// </summary>
	public static void CreateScreenSpaceLabelLine(int numSegments, float radius, float lineThickness, Vector3 anchorScreenA, Vector3 anchorScreenB, Vector3 anchorScreenC, ref Mesh mesh)
	{
		int numVertices = numSegments + 3;
		int numArrayVerts = numVertices * 2;
		int indicesCount = (numArrayVerts + 2) * 3;
		float halfThickness = lineThickness * 0.5f;
		
		//Create Verts
		Vector3[] verts = new Vector3[numArrayVerts];
		int currentVertIndex = 0;
		
		//Create the circle at point A
		for (int i = 0; i < numSegments; i++)
		{
			float t = (float)i / (float)numSegments;
			
			float x = Mathf.Sin(t * Mathf.PI * 2.0f);
			float y = Mathf.Cos(t * Mathf.PI * 2.0f);
			
			// Even slots hold the outer edge (radius + half thickness) and odd slots the inner
			// edge. Angles run from +y toward +x.
			verts[currentVertIndex++] = new Vector3(x * (radius + halfThickness), y * (radius + halfThickness), 0) + anchorScreenA;
			verts[currentVertIndex++] = new Vector3(x * (radius - halfThickness), y * (radius - halfThickness), 0) + anchorScreenA;
		}
		
		//Create indices for the circle
		int[] indices = new int[indicesCount];
		int indexCount = 0;
		int numArrayVertsCircle = numSegments * 2;
		for (int i = 0; i < numSegments; i++)
		{
			int offset = i * 2;
			//triangle 1
			indices[indexCount++] = 1 + offset;
			indices[indexCount++] = 0 + offset;
			// The modulo wraps the last segment's far edge back to vertices 0 and 1 so the ring
			// closes. With 8 segments (16 ring vertices), i = 7 uses (15,14,0) and (15,0,1).
			indices[indexCount++] = (2 + offset) % numArrayVertsCircle;
			
			//triangle 2
			indices[indexCount++] = 1 + offset;
			indices[indexCount++] = (2 + offset) % numArrayVertsCircle;
			indices[indexCount++] = (3 + offset) % numArrayVertsCircle;
		}
		
		//Create the line
		Vector3 forwardVector = Vector3.Normalize(anchorScreenB - anchorScreenA);
		Vector3 circleConnection = anchorScreenA + forwardVector * radius;
		// Crossing with Vector3.forward gives a perpendicular that lies in the screen plane. The
		// line begins at A + direction × radius, on the ring's middle circle.
		Vector3 circleConnectionPerpendicular = Vector3.Cross(forwardVector, Vector3.forward);
		
		Vector3 forward2 = Vector3.Normalize(anchorScreenC - anchorScreenB);
		Vector3 rightVector2 = Vector3.Cross(forward2, Vector3.forward);
		
		// The joint at B uses the average of the two perpendiculars so the bend is mitred. The
		// average is not renormalised, so a 90° bend narrows the joint to about 0.707 of the full
		// thickness.
		Vector3 perpendicular = Vector3.Lerp(circleConnectionPerpendicular, rightVector2, 0.5f);
		
		verts[currentVertIndex++] = circleConnection - circleConnectionPerpendicular * halfThickness;
		verts[currentVertIndex++] = circleConnection + circleConnectionPerpendicular * halfThickness;
		
		verts[currentVertIndex++] = anchorScreenB - perpendicular * halfThickness;
		verts[currentVertIndex++] = anchorScreenB + perpendicular * halfThickness;
		
		// The first line quad joins the pair where the line leaves the ring to the B pair. The
		// second quad shares the B pair (baseIndex + 2) with the C pair.
		int baseIndex = numArrayVertsCircle;
		indices[indexCount++] = 1 + baseIndex;
		indices[indexCount++] = 0 + baseIndex;
		indices[indexCount++] = 2 + baseIndex;
		indices[indexCount++] = 1 + baseIndex;
		indices[indexCount++] = 2 + baseIndex;
		indices[indexCount++] = 3 + baseIndex;
		
		verts[currentVertIndex++] = anchorScreenC - rightVector2 * halfThickness;
		verts[currentVertIndex++] = anchorScreenC + rightVector2 * halfThickness;
		
		baseIndex += 2;
		indices[indexCount++] = 1 + baseIndex;
		indices[indexCount++] = 0 + baseIndex;
		indices[indexCount++] = 2 + baseIndex;
		indices[indexCount++] = 1 + baseIndex;
		indices[indexCount++] = 2 + baseIndex;
		indices[indexCount++] = 3 + baseIndex;
		
		//Create UVs based on verts, use x for a factor from 0 -> 1 of length and y for 0, 1 top bottom
		Vector2[] uvs = new Vector2[numArrayVerts];
		// UVs cycle (0,0), (0,1), (1,0), (1,1) across each two consecutive vertex pairs. The break
		// handles totals that are not a multiple of four: 2 segments give 10 vertices, so the last
		// pair only gets the first two values.
		for (int i = 0; i < numArrayVerts; i += 4)
		{
			uvs[i] = Vector2.zero;
			uvs[i+1] = Vector2.up;
			if (i+2 >= numArrayVerts) break;			//we are at the end of the circular part of the line
			uvs[i+2] = Vector2.right;
			uvs[i+3] = Vector2.one;
		}
		
		// u of the second channel is distance from A divided by the distance from A to C, plus
		// 0.9, and is the same for both vertices of a pair. The pair at C gets 1.9, and a point
		// halfway along gets 1.4.
		float disToC = Vector3.Distance(anchorScreenA, anchorScreenC);
		
		Vector2[] uv1s = new Vector2[numArrayVerts];
		for (int i = 0; i < numArrayVerts; i += 2)
		{
			float dist = Vector3.Distance(anchorScreenA, verts[i]);
			uv1s[i] = new Vector2((dist / disToC) + 0.9f, 0.5f);
			uv1s[i+1] = new Vector2((dist / disToC) + 0.9f, 0.5f);
		}
		
		mesh.Clear();
		mesh.vertices = verts;
		mesh.uv = uvs;
		mesh.uv1 = uv1s;
		mesh.SetTriangles(indices, 0);
		// Passing false sends the data to the GPU and keeps the CPU copy readable, so the next
		// call can clear and rebuild it.
		mesh.UploadMeshData(false);
	}
	
	#endregion
	
	#region JSON Conversion
	/// <summary>
	/// Reads consecutive triples as vectors; a null array returns null. Integer division drops
	/// leftover floats: 7 floats give 2 vectors.
	/// </summary>
	public static Vector3[] FloatToVector3(float[] floatArray)
	{
		if (floatArray == null)
		{
			return null;
		}
		Vector3[] posArray = new Vector3[floatArray.Length / 3];
		for (int i = 0; i < posArray.Length; i++ )
		{
			int index = i * 3;
			posArray[i] = new Vector3(floatArray[index], floatArray[index + 1], floatArray[index + 2]);
		}
		
		return posArray;
	}
	
	/// <summary>
	/// Reads consecutive pairs; a null array returns null and an odd final float is dropped.
	/// </summary>
	public static Vector2[] FloatToVector2(float[] floatArray)
	{
		if (floatArray == null)
		{
			return null;
		}
		Vector2[] uvMap = new Vector2[floatArray.Length / 2];
		for (int i = 0; i < uvMap.Length; i++ )
		{
			int index = i * 2;
			uvMap[i] = new Vector2(floatArray[index], floatArray[index + 1]);
		}
		
		return uvMap;
	}
	
	/// <summary>
	/// Stores x, y, z, w in that order, the order FloatToQuaternion reads back.
	/// </summary>
	public static float[] QuaternionToFloat(Quaternion quaternion)
	{
		float[] quaternionFloat = new float[4];
		quaternionFloat[0] = quaternion.x;
		quaternionFloat[1] = quaternion.y;
		quaternionFloat[2] = quaternion.z;
		quaternionFloat[3] = quaternion.w;
		
		return quaternionFloat;
	}
	
	/// <summary>
	/// Needs at least four entries in x, y, z, w order, with no null check.
	/// </summary>
	public static Quaternion FloatToQuaternion(float[] floatArray)
	{
		return new Quaternion(floatArray[0], floatArray[1], floatArray[2], floatArray[3]);
	}
	
	/// <summary>
	/// Inverse of FloatToVector3. A null array throws when its Length is read.
	/// </summary>
	public static float[] Vector3ToFloat(Vector3[] vectorArray)
	{
		float[] floatArray = new float[vectorArray.Length * 3];
		for (int i = 0; i < vectorArray.Length; i++)
		{
			int index = i * 3;
			floatArray[index] = vectorArray[i].x;
			floatArray[index + 1] = vectorArray[i].y;
			floatArray[index + 2] = vectorArray[i].z;
		}
		
		return floatArray;
	}
	
	public static float[] Vector2ToFloat(Vector2[] vectorArray)
	{
		float[] floatArray = new float[vectorArray.Length * 2];
		for (int i = 0; i < vectorArray.Length; i++)
		{
			int index = i * 2;
			floatArray[index] = vectorArray[i].x;
			floatArray[index + 1] = vectorArray[i].y;
		}
		
		return floatArray;
	}
	
	/// <summary>
	/// Stores r, g, b, a per color, the order FloatToColor reads back.
	/// </summary>
	public static float[] ColorToFloat(Color[] colorArray)
	{
		float[] floatArray = new float[colorArray.Length * 4];
		for (int i = 0; i < colorArray.Length; i++)
		{
			int index = i * 4;
			floatArray[index] = colorArray[i].r;
			floatArray[index + 1] = colorArray[i].g;
			floatArray[index + 2] = colorArray[i].b;
			floatArray[index + 3] = colorArray[i].a;
		}
		
		return floatArray;
	}
	
	/// <summary>
	/// Reads groups of four as r, g, b, a; a null array returns null and leftover floats are
	/// dropped.
	/// </summary>
	public static Color[] FloatToColor(float[] floatArray)
	{
		if (floatArray == null)
		{
			return null;
		}
		Color[] colorArray = new Color[floatArray.Length / 4];
		for (int i = 0; i < colorArray.Length; i++)
		{
			int index = i * 4;
			colorArray[i] = new Color(floatArray[index], floatArray[index + 1], floatArray[index + 2], floatArray[index + 3]);
		}
		
		return colorArray;
	}
	#endregion
}
