/*
 * Models one hex cell of the meta map and converts it to and from a flat serializable form. A
 * sector derives its world position and rotation from its hex coordinates and builds a hex mesh of
 * fixed size there. SectorSerializer copies ID, coordinates, pose and mesh arrays into plain
 * arrays, and Deserialize rebuilds a sector from them without sector data and with an empty zone
 * type.
 */
using UnityEngine;
using System.Collections.Generic;
using utils;
using metaMap;

namespace metaMap.zone
{
	public class BorderInfo
	{
		public const int OUT = 0;
		public const int IN = 1;
		public const int RIGHT = 2;
		public const int LEFT = 3;

		public List<Vector3> Position;
		public List<Vector3> Normal;
		public List<int> UVType;
		public BorderInfo ()
		{
			Position = new List<Vector3>();
			Normal  = new List<Vector3>();
			UVType  = new List<int>();
		}
	}

	public class MeshInfo
	{
		public Vector3[] Vertex;
		public Vector2[] UV0;
		public Color[] Color;
		public int[] Triangle;

		public bool Enabled = true;
		public MeshInfo(){ }
	}

	public class MetaMapSector
	{
		/// <summary>
		/// Both constructors that take data build the mesh at this size.
		/// </summary>
		const float HEX_SIZE = 0.035f;

		public int ID;
		public ESubZoneType ZoneType;
		public Vector3 Position;
		public Quaternion Rotation;
		public int X;
		public int Y;
		public MetaMapManager.SectorData SectorData;

		public MeshInfo HexMesh;

		public bool IsDirty = true;

		/// <summary>
		/// Sectors made from grid coordinates keep ID at 0 and SectorData null; only the SectorData
		/// constructor sets them.
		/// </summary>
		public MetaMapSector(int x, int y, Color color, ESubZoneType zonetype)
		{
			X = x;
			Y = y;
			MetaMapManager.WorldPositionFromHex (x, y, out Position, out Rotation);
			HexMesh = MeshUtils.CreateHexMeshInfo(Position, Rotation, color, HEX_SIZE);
			ZoneType = zonetype;
		}

		public MetaMapSector(MetaMapManager.SectorData sectorData)
		{
			SectorData = sectorData;
			ID = SectorData.Id;
			// Coordinates are cast to int, which truncates, e.g. 3.7 becomes 3.
			X = (int)SectorData.Position.x;
			Y = (int)SectorData.Position.y;
			MetaMapManager.WorldPositionFromHex(X, Y, out Position, out Rotation);
			HexMesh = MeshUtils.CreateHexMeshInfo(Position, Rotation, Color.white, HEX_SIZE);
			ZoneType = MetaMapZoneManager.GetSectorSubZoneType(sectorData);
		}

		/// <summary>
		/// Creates only an empty mesh container, which Deserialize then fills.
		/// </summary>
		public MetaMapSector()
		{
			HexMesh = new MeshInfo();
		}

		public SectorSerializer Serialize()
		{
			return new SectorSerializer(this);
		}
	}
}



namespace metaMap.zone
{
	[System.Serializable]
	public class SectorSerializer : ISerializer
	{
		[SerializeField] private int m_id;
		[SerializeField] private float[] m_position;
		[SerializeField] private int m_x;
		[SerializeField] private int m_y;
		[SerializeField] private float[] m_vertex;
		[SerializeField] private float[] m_color;
		[SerializeField] private float[] m_uv0;
		[SerializeField] private int[]  m_triangle;
		[SerializeField] private float[] m_rotation;

		public SectorSerializer() { }

		public SectorSerializer(MetaMapSector sector)
		{
			m_id = sector.ID;
			m_position = new float[] { sector.Position.x, sector.Position.y, sector.Position.z };
			m_x = sector.X;
			m_y = sector.Y;
			m_rotation = MeshUtils.QuaternionToFloat(sector.Rotation);
			m_vertex = MeshUtils.Vector3ToFloat(sector.HexMesh.Vertex);
			m_color = MeshUtils.ColorToFloat(sector.HexMesh.Color);
			m_uv0 = MeshUtils.Vector2ToFloat(sector.HexMesh.UV0);
			// The triangle array is stored as the same reference, while vertices, colors and UVs
			// are converted into new float arrays.
			m_triangle = sector.HexMesh.Triangle;
		}

		/// <summary>
		/// Key reads and writes the ID as text; setting a non-numeric string makes int.Parse throw.
		/// </summary>
		public string Key {get {return m_id.ToString(); } set{ m_id = int.Parse(value); } }

		public MetaMapSector Deserialize()
		{
			// The nested HexMesh initializer sets fields on the MeshInfo created by the
			// parameterless constructor instead of replacing it; m_position must hold at least
			// three values.
			return new MetaMapSector()
			{
				ID = m_id,
				Position = new Vector3(m_position[0], m_position[1], m_position[2]),
				X = m_x,
				Y = m_y,
				Rotation = MeshUtils.FloatToQuaternion(m_rotation),
				HexMesh = 
				{
					Vertex = MeshUtils.FloatToVector3(m_vertex),
					Color = MeshUtils.FloatToColor(m_color),
					UV0 = MeshUtils.FloatToVector2(m_uv0),
					Triangle = m_triangle
				},
				ZoneType = ESubZoneType.Empty
			};
		}
	}
}
