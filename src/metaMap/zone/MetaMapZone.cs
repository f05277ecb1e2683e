/*
 * Keeps the drawing for one map zone: its sectors grouped by sub-zone type, one combined hex mesh
 * per sub-zone type, one border mesh per border type, and a zone-control hex with an animated
 * claim effect. Sectors arrive through AddSector or UpdateSector, which set IsDirty. The owner
 * then calls Update each frame and RebuildMeshes when IsDirty is set; rebuilding merges sector
 * geometry, redoes the borders and starts or reverses the claim effect. Dispatcher events set fade
 * targets that Update eases toward, and dispose unhooks those events and destroys every object
 * created here.
 */
using UnityEngine;
using System.Collections.Generic;
using utils;
using settings;

namespace metaMap.zone
{
	public class MetaMapZone
	{
		/// <summary>
		/// Higher queues draw later, so hexes draw first, then borders, then the zone-control hex
		/// over both.
		/// </summary>
		private const int HEX_RENDER_QUEUE 				= 2997;
		private const int BORDER_RENDER_QUEUE 			= 2998;
		private const int ZONE_CONTROL_QUEUE 			= 2999;
		
		/// <summary>
		/// Fade units per second; a full fade from 0 to 1 takes about a third of a second.
		/// </summary>
		private const float FADE_SPEED 					= 3.0f;

// VARS /////////////////////////////////////////////////////////////////////////////////////////////////////////

// Public Vars
		public bool IsDirty 							= true;

// Private Vars 
		private int ID;
		/// <summary>
		/// Zone IDs that never count as claimed and never show the zone-control hex.
		/// </summary>
		private static readonly List<int> m_claimIgnoreList;
		
		/// <summary>
		/// Keyed by sub-zone type, then by sector ID. UpdateSector removes a sector from its old
		/// group before AddSector files it again, so each ID sits in one group.
		/// </summary>
		private Dictionary<ESubZoneType, Dictionary<int, MetaMapSector>> m_sectors;
		private Dictionary<ESubZoneType, MeshFilter> m_meshesHex;
		private Dictionary<EBorderType, MeshFilter> m_meshesBorder;
		private Dictionary<EBorderType, Color> m_colorsBorder;
		private Dictionary<EBorderType, Color> m_colorsBorderFade;
		private MeshFilter m_zoneClaimedHexMesh;
		
		private MetaMapZoneFXBehaviour m_fxBehvaiour;

		/// <summary>
		/// Fade amounts stay in 0 to 1. Both start at 0 with a target of 0, so nothing fades until
		/// a dispatcher event changes a target.
		/// </summary>
		private float m_borderFade;
		private float m_borderFadeTarget;
		
		private float m_hexFade;
		private float m_hexFadeTarget;

		private int m_totalNumSectors;
		/// <summary>
		/// Counts RebuildMeshes calls. It is read before the increment, so the first two rebuilds
		/// set the claim effect instantly and later ones animate it.
		/// </summary>
		private int m_initialized = 0;

// METHODS //////////////////////////////////////////////////////////////////////////////////////////////////////

		static MetaMapZone()
		{
			m_claimIgnoreList 				= new List<int>( 3 );
			m_claimIgnoreList.Add( 0 );
			m_claimIgnoreList.Add( 7 );
			m_claimIgnoreList.Add( 50 );
			m_claimIgnoreList.Add( 51 );
			m_claimIgnoreList.Add( 100 );
			m_claimIgnoreList.Add( 101 );
		}

// Constructor
		public MetaMapZone( int id, Transform parent )
		{
			// The root uses an identity local transform, so its children share the parent's space.
			ID = id;
			
			m_sectors 						= new Dictionary<ESubZoneType, Dictionary<int, MetaMapSector>>();
			
// Zone Root Game Object
			GameObject zoneRoot				= new GameObject( "Zone" + ID );
			zoneRoot.transform.parent 		= parent;
			zoneRoot.transform.localPosition= Vector3.zero;
			zoneRoot.transform.localRotation= Quaternion.identity;
			zoneRoot.transform.localScale	= Vector3.one;
			
			m_meshesHex						= new Dictionary<ESubZoneType, MeshFilter>();
			m_meshesBorder 					= new Dictionary<EBorderType, MeshFilter>();
			m_colorsBorder 					= new Dictionary<EBorderType, Color>();
			m_colorsBorderFade				= new Dictionary<EBorderType, Color>();
			
// Claimed Hex 
			m_meshesHex.Add( ESubZoneType.Claimed, CreateRenderObject( "Claimed", zoneRoot.transform, "Meta2/Materials/ZoneClaimed", HEX_RENDER_QUEUE, Color.white ) );
			
			// The fade colour keeps the same RGB with alpha 0, so lerping between the two changes
			// only opacity.
			Color claimedColor 				= ClientSettings.MetaZoneClaimedColor;
			m_colorsBorder.Add( EBorderType.Claimed, claimedColor );
			m_colorsBorderFade.Add( EBorderType.Claimed, new Color( claimedColor.r, claimedColor.g, claimedColor.b, 0.0f ) );
			m_meshesBorder.Add( EBorderType.Claimed, CreateRenderObject( "ClaimBorder", zoneRoot.transform, "Meta2/Materials/ZoneClaimedBorder", BORDER_RENDER_QUEUE, m_colorsBorder[ EBorderType.Claimed ] ) );

// Locked Weapon Hex
			m_meshesHex.Add( ESubZoneType.Locked, CreateRenderObject( "Locked", zoneRoot.transform, "Meta2/Materials/ZoneLocked", HEX_RENDER_QUEUE, Color.white ) );
			
			Color lockedColor 				= ClientSettings.MetaZoneLockedColor;
			m_colorsBorderFade.Add( EBorderType.Locked, new Color( lockedColor.r, lockedColor.g, lockedColor.b, 0.0f ) );
			m_colorsBorder.Add( EBorderType.Locked, lockedColor );
			m_meshesBorder.Add( EBorderType.Locked, CreateRenderObject( "LockedBorder", zoneRoot.transform, "Meta2/Materials/ZoneClaimedBorder", BORDER_RENDER_QUEUE, m_colorsBorder[ EBorderType.Locked ] ) );
			
// Active Weapon Hex
			m_meshesHex.Add( ESubZoneType.Active, CreateRenderObject( "Active", zoneRoot.transform, "Meta2/Materials/ZoneClaimed", HEX_RENDER_QUEUE, Color.white ) );

			Color activeColor 				= ClientSettings.MetaZoneActiveColor;
			m_colorsBorderFade.Add( EBorderType.Active, new Color( activeColor.r, activeColor.g, activeColor.b, 0.0f ) );
			m_colorsBorder.Add( EBorderType.Active, activeColor );
			m_meshesBorder.Add( EBorderType.Active, CreateRenderObject( "ActiveBorder", zoneRoot.transform, "Meta2/Materials/ZoneClaimedBorder", BORDER_RENDER_QUEUE, m_colorsBorder[ EBorderType.Active ] ) );

// Zone Claimed Hex	
			m_zoneClaimedHexMesh			= CreateRenderObject( "ZoneControlHex", zoneRoot.transform, "Meta2/Materials/ZoneControl", ZONE_CONTROL_QUEUE, Color.white );
			
// Listen for dispatcher events 
			MetaMapDispatcher.Instance.OnZoneToSector += OnZoneToSector;
			MetaMapDispatcher.Instance.OnSectorToZone += OnSectorToZone;
		}

// Dispose 
		public void dispose()
		{
			if ( MetaMapDispatcher.Instance != null )
			{
				MetaMapDispatcher.Instance.OnZoneToSector -= OnZoneToSector;
				MetaMapDispatcher.Instance.OnSectorToZone -= OnSectorToZone;
			}
			
			// The root is read from the zone-control hex's parent before that object is destroyed,
			// because no field keeps it.
			Transform zoneRoot				= m_zoneClaimedHexMesh != null ? m_zoneClaimedHexMesh.transform.parent : null;
			
			foreach ( KeyValuePair<ESubZoneType, MeshFilter> mesh in m_meshesHex )
			{
				if ( mesh.Value != null ) 
					DestroyRenderObject(mesh.Value);
			}
			m_meshesHex.Clear();
			m_meshesHex						= null;
			
			foreach ( KeyValuePair<EBorderType, MeshFilter> mesh in m_meshesBorder )
			{
				if ( mesh.Value != null )
					DestroyRenderObject(mesh.Value);
			}
			m_meshesBorder.Clear();
			m_meshesBorder					= null;
			
			if ( m_zoneClaimedHexMesh != null )
				DestroyRenderObject(m_zoneClaimedHexMesh);
			m_zoneClaimedHexMesh			= null;
			
			if ( zoneRoot != null )
				GameObject.Destroy(zoneRoot.gameObject);
			
			m_sectors						= null;
			m_colorsBorder					= null;
			m_colorsBorderFade				= null;
			m_fxBehvaiour 					= null;
		}
		
		
		private void CreateClaimZoneMesh( GameObject zoneGameObject )
		{}

		/// <summary>
		/// Destroys the mesh asset as well as its game object, since each mesh came from new Mesh
		/// in CreateRenderObject.
		/// </summary>
		private static void DestroyRenderObject( MeshFilter meshFilter )
		{
			if ( meshFilter.sharedMesh != null )
				GameObject.Destroy( meshFilter.sharedMesh );
			GameObject.Destroy( meshFilter.gameObject );
		}

		/// <summary>
		/// Sets fade targets only; Update fades hexes and borders out and deactivates them when
		/// they reach 0.
		/// </summary>
		public void OnSectorToZone()
		{
			m_hexFadeTarget					= 0.0f;
			m_borderFadeTarget				= 0.0f;
		}

		/// <summary>
		/// Objects are activated before the fade-in so Update's colour changes are visible. The
		/// zone-control hex is skipped for ignored zone IDs.
		/// </summary>
		public void OnZoneToSector()
		{
			m_hexFadeTarget					= 1.0f;
			foreach ( ESubZoneType subZoneType in m_meshesHex.Keys )
			{
				m_meshesHex[ subZoneType ].gameObject.SetActive( true );
			}

			m_borderFadeTarget				= 1.0f;
			foreach ( EBorderType borderType in m_meshesBorder.Keys )
			{
				m_meshesBorder[ borderType ].gameObject.SetActive( true );
			}

			if ( !m_claimIgnoreList.Contains( ID ) )
			{
				m_zoneClaimedHexMesh.gameObject.SetActive( true );
			}
		}
		
		/// <summary>
		/// Advances the claim effect, then moves each fade by FADE_SPEED per second toward its
		/// target. Clamp01 makes the value land exactly on a target of 0 or 1, which stops further
		/// steps. At 60 frames per second each step is 0.05, so a fade from 0 reaches 1 in 20
		/// frames.
		/// </summary>
		public void Update()
		{
// Update claim control material
			if ( m_fxBehvaiour != null )
			{
				m_fxBehvaiour.Update();
			}
			
// Border Fading
			if ( m_borderFade != m_borderFadeTarget )
			{
				float speed							= m_borderFade > m_borderFadeTarget ? -FADE_SPEED : FADE_SPEED;
				m_borderFade 	 					+= speed * Time.deltaTime;
				m_borderFade 	 					= Mathf.Clamp01( m_borderFade );
				
				// At 0 the borders are hidden rather than drawn fully transparent.
				if ( m_borderFade == 0.0f )
				{
					foreach ( EBorderType borderType in m_meshesBorder.Keys )
					{
						m_meshesBorder[ borderType ].gameObject.SetActive( false );
					}
				}
				else 
				{
					foreach ( EBorderType borderType in m_meshesBorder.Keys )
					{
						m_meshesBorder[ borderType ].renderer.material.color = Color.Lerp( m_colorsBorderFade[ borderType ], m_colorsBorder[ borderType ], m_borderFade );
					}
				}
			}

// Hex Fading 
			if ( m_hexFade != m_hexFadeTarget )
			{
				float speed							= m_hexFade > m_hexFadeTarget ? -FADE_SPEED : FADE_SPEED;
				m_hexFade 	 						+= speed * Time.deltaTime;
				m_hexFade 	 						= Mathf.Clamp01( m_hexFade );

				if ( m_hexFade == 0.0f )
				{
					foreach ( ESubZoneType subZoneType in m_meshesHex.Keys )
					{
						m_meshesHex[ subZoneType ].gameObject.SetActive( false );
					}

					m_zoneClaimedHexMesh.gameObject.SetActive( false );
				}
				else 
				{
					foreach ( ESubZoneType subZoneType in m_meshesHex.Keys )
					{
						// Hex meshes keep white RGB and fade only in alpha.
						m_meshesHex[ subZoneType ].renderer.material.color = Color.Lerp( new Color( 1, 1, 1, 0 ), Color.white , m_hexFade );
					}

					// The zone-control hex is tinted only while it is active, from black to white,
					// so it stays dark while faded.
					if ( m_zoneClaimedHexMesh.gameObject.activeInHierarchy )
					{
						m_zoneClaimedHexMesh.renderer.material.color = Color.Lerp( Color.black, Color.white, m_hexFade );
					}
				}
			}
		}
		
		/// <summary>
		/// Builds a child object at the parent's origin with a renderer and an empty dynamic mesh.
		/// Callers reach the game object and renderer through the returned MeshFilter.
		/// </summary>
		private MeshFilter CreateRenderObject( string name, Transform parent, string materialName, int renderQueue, Color color )
		{													
			GameObject go					= new GameObject( name );
			go.transform.parent				= parent;
			go.transform.localPosition		= Vector3.zero;
			go.transform.localRotation		= Quaternion.identity;
			go.transform.localScale			= Vector3.one;
			
			MeshRenderer meshRenderer		= go.AddComponent<MeshRenderer>();
			meshRenderer.material			= MaterialCache.getMaterial( materialName );
			meshRenderer.material.renderQueue = renderQueue;
			meshRenderer.material.color		= color;

            MeshFilter meshFilter			= go.AddComponent<MeshFilter>();
            meshFilter.mesh					= new Mesh();
            meshFilter.mesh.MarkDynamic();
			
			return meshFilter;
		}
		
		/// <summary>
		/// Reclassifies a sector whose data changed. It finds the sector in whichever sub-zone
		/// group holds it, removes it, and re-adds it through AddSector, which works out the type
		/// again and sets IsDirty. If no group holds the ID, it logs a crash and does nothing else.
		/// </summary>
		public void UpdateSector( int id )
		{ 
			MetaMapSector target = null;
			
			foreach ( KeyValuePair<ESubZoneType, Dictionary<int, MetaMapSector>> subZone in m_sectors )
			{
				if ( subZone.Value.ContainsKey( id ) )
				{
					target = subZone.Value[ id ];
					subZone.Value.Remove( id );
					
					if ( subZone.Value.Count == 0 )
					{
						// UpdateHexMeshes skips empty groups, so the old geometry is cleared here
						// or it would still be drawn.
						m_meshesHex[ subZone.Key ].mesh.Clear();
					}
					
					break;
				}
			}
			
			if ( target == null )
			{						
				Logger.Crash( "no sector found for id " + id );
				return;
			}
			
			AddSector( target );
		}

		public void AddSector( MetaMapSector sector )
		{ 
			// The sub-zone type comes from saved meta data, not from the caller.
			sector.ZoneType					= MetaMapZoneManager.GetSectorSubZoneType( sector.SectorData );
			
			if ( !m_sectors.ContainsKey( sector.ZoneType ) )
			{
				m_sectors.Add( sector.ZoneType, new Dictionary<int, MetaMapSector>() );
			}
			
			// Only new IDs raise m_totalNumSectors; a repeated ID replaces the stored sector.
			if ( !m_sectors[ sector.ZoneType ].ContainsKey( sector.ID ) )
			{
				m_sectors[ sector.ZoneType ].Add( sector.ID, sector );
				m_totalNumSectors ++;
			}
			else 
			{
				m_sectors[ sector.ZoneType ][ sector.ID ] = sector;
			}
			
			IsDirty							= true;
		}

		/// <summary>
		/// Collects the outer edges of one sub-zone's sectors. Each sector edge with no same-type
		/// neighbour in that direction adds its two end points, one normal per point and one UV
		/// type. Edge i runs from HexMesh vertex i+1 to vertex (i+1)%6+1, so edge 5 uses vertices 6
		/// and 1. A missing group yields an empty BorderInfo.
		/// </summary>
		public void CreateZoneBorder( out BorderInfo borderInfo, ESubZoneType zoneType )
		{			
			borderInfo						= new BorderInfo();
			
			if ( !m_sectors.ContainsKey( zoneType ) ) 
			{
				return;
			}
			
			foreach ( MetaMapSector sector in m_sectors[ zoneType ].Values )
			{
				Dictionary<int, MetaMapSector> neighbors = new Dictionary<int, MetaMapSector>(6);
				
				for ( int i = 0; i < 6; i++ )
				{
					MetaMapSector neighbor = MetaMapZoneManager.Instance.GetNeighborSectorByIndex( sector.X, sector.Y, i );
						
					if ( neighbor != null && neighbor.ZoneType == zoneType )
					{
						neighbors.Add( i, neighbor );
					}
				}
				
				for ( int i = 0; i < 6; i++ )
				{
					// index and index2 are the directions of the edges before and after edge i.
					// indexPrev and index3 are the far vertices of those edges, used when that
					// adjacent edge is shared with a neighbour.
					int index 				= i - 1;
					if ( index < 0 )
					{
						index 			   += 6;
					}
					
					int index2 				= ( i + 1 ) % 6;
						
					int indexPrev 			= i;
					if ( indexPrev < 1 )
					{
						indexPrev 		   += 6;
					}

					int index0 				= i + 1;
					int index1 				= ( i + 1 ) % 6 + 1;
					int index3 				= ( i + 2 ) % 6 + 1;
					
					if ( !neighbors.ContainsKey( i ) )
					{
						borderInfo.Position.Add( sector.HexMesh.Vertex[ index0 ] );
						borderInfo.Position.Add( sector.HexMesh.Vertex[ index1 ] );

						bool uv0 			= false, uv1 = false;
						
						// With no neighbour on the adjacent edge either, the point is an outer
						// corner and its normal points away from the sector position. Otherwise
						// the normal runs along the shared adjacent edge, away from its far
						// vertex.
						if ( !neighbors.ContainsKey( index ) )
						{
							borderInfo.Normal.Add( Vector3.Normalize( sector.HexMesh.Vertex[ index0 ] - sector.Position ) );
						} 
						else {
							borderInfo.Normal.Add( Vector3.Normalize( sector.HexMesh.Vertex[ index0 ] - sector.HexMesh.Vertex[ indexPrev ] ) );
							uv0 			= true;
						}
						
						if ( !neighbors.ContainsKey( index2 ) )
						{
							borderInfo.Normal.Add( Vector3.Normalize( sector.HexMesh.Vertex[ index1 ] - sector.Position ) );
						}
						else {
							borderInfo.Normal.Add( Vector3.Normalize( sector.HexMesh.Vertex[ index1 ] - sector.HexMesh.Vertex[ index3 ] ) );
							uv1 			= true;
						}

						// UV type 1 when both ends are outer corners, 0 when both sit against
						// neighbours, and 2 when they are mixed.
						if ( uv0 )
						{
							if ( uv1 )
							{
								borderInfo.UVType.Add( 0 );
							}
							else {
								borderInfo.UVType.Add( 2 );
							}
						}
						else if ( uv1 )
						{
							borderInfo.UVType.Add( 2 );
						}
						else {
							borderInfo.UVType.Add( 1 );
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Merges every sector of each non-empty sub-zone type into that type's single mesh. Each
		/// sector adds 7 vertices and 18 indices, and its indices are shifted by the vertices
		/// already written. For the third sector vertIndex is 14, so a local index of 3 becomes 17.
		/// </summary>
		private void UpdateHexMeshes()
		{
			foreach ( KeyValuePair<ESubZoneType, MeshFilter> meshFilter in m_meshesHex )
			{
				ESubZoneType subZoneType	= meshFilter.Key;
				
				if ( !m_sectors.ContainsKey( subZoneType ) || m_sectors[ subZoneType ].Count == 0 )
				{
					continue;
				}
				
				Vector3[] positions			= new Vector3[ m_sectors[ subZoneType ].Count * 7 ];
				Vector2[] uvs				= new Vector2[ m_sectors[ subZoneType ].Count * 7 ];
				Color[] colors				= new Color[ m_sectors[ subZoneType ].Count * 7 ];
				int[] indices				= new int[ m_sectors[ subZoneType ].Count * 18 ];
				
				int vertIndex				= 0;
				int triIndex				= 0;
				
				foreach ( MetaMapSector sector in m_sectors[ subZoneType ].Values )
				{	
					sector.HexMesh.Vertex.CopyTo( positions, vertIndex );
					sector.HexMesh.UV0.CopyTo( uvs, vertIndex );
					sector.HexMesh.Color.CopyTo( colors, vertIndex );
					for ( int i = 0; i < 18; i++ )
					{
						indices[ triIndex + i ] = sector.HexMesh.Triangle[ i ] + vertIndex;
					}
					vertIndex				+= 7;
					triIndex				+= 18 ; 
				}
				
				m_meshesHex[ subZoneType ].mesh.Clear();
                m_meshesHex[ subZoneType ].mesh.vertices = positions;
                m_meshesHex[ subZoneType ].mesh.uv = uvs;
                m_meshesHex[ subZoneType ].mesh.colors = colors;
				m_meshesHex[ subZoneType ].mesh.SetTriangles( indices, 0 );
				// Passing false keeps the mesh data readable after upload.
				m_meshesHex[ subZoneType ].mesh.UploadMeshData( false );
			}
		}
		
		private void UpdateBorderMesh( ESubZoneType zoneType, EBorderType borderType )
		{
			BorderInfo borderInfo;
			CreateZoneBorder( out borderInfo, zoneType );
				
			// Replaces the whole border mesh on every rebuild.
			m_meshesBorder[ borderType ].mesh 	= MeshUtils.CreateBorder( borderInfo, 0.003f );
		}
		
		/// <summary>
		/// Hex meshes are rebuilt first because CreateZoneControlFX copies the claimed hex mesh. A
		/// claimed zone drives the effect to 1, creating it the first time it is needed. A zone no
		/// longer claimed drives an existing effect to 0, which hides the zone-control hex once it
		/// gets there.
		/// </summary>
		public void RebuildMeshes()
		{
			UpdateHexMeshes();
			UpdateBorderMesh( ESubZoneType.Claimed, 	EBorderType.Claimed );
			UpdateBorderMesh( ESubZoneType.Locked, 		EBorderType.Locked );
			UpdateBorderMesh( ESubZoneType.Active,	    EBorderType.Active );
			IsDirty							= false;
			
			if ( isZoneClaimed() )
			{
				if ( m_fxBehvaiour == null )
				{
					CreateZoneControlFX();
				}
				
				m_fxBehvaiour.SetValue( 1.0f, m_initialized <= 1 );
			}
			else if ( m_fxBehvaiour != null ) 
			{
				m_fxBehvaiour.SetValue( 0.0f, m_initialized <= 1 );
			}
			
			m_initialized ++;
		}
		
		/// <summary>
		/// True only when the ID is not ignored, a claimed group exists, and every other sub-zone
		/// group is empty.
		/// </summary>
		private bool isZoneClaimed()
		{
			if ( m_claimIgnoreList.Contains( ID ) || !m_sectors.ContainsKey( ESubZoneType.Claimed ) )
			{
				return false;
			}
			
			foreach ( ESubZoneType subZoneType in m_sectors.Keys )
			{
				switch ( subZoneType )
				{
					case ESubZoneType.Claimed:
						break;
	
					default:
						if ( m_sectors[ subZoneType ].Count > 0 )
						{
							return false;
						}
						break;
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Copies the claimed hex mesh into the zone-control hex and sets its shader centre and
		/// radius. The centre is the claimed sector nearest the average sector position, and the
		/// radius is the largest distance from it plus 0.08. For three sectors in a row at x 0, 1
		/// and 2, the average is 1, the middle sector is the centre and _Radius is 1.08. The FX
		/// object then animates _DispRadius on this material.
		/// </summary>
		public void CreateZoneControlFX()
		{
			m_zoneClaimedHexMesh.mesh		= (Mesh)GameObject.Instantiate( m_meshesHex[ ESubZoneType.Claimed ].mesh );
			
			Vector3 centerV					= Vector3.zero;
			float initialRadius				= 0.0f;
			
			if ( m_sectors.ContainsKey( ESubZoneType.Claimed ) )
			{
				foreach ( MetaMapSector sector in m_sectors[ ESubZoneType.Claimed ].Values )
				{
					centerV					+= sector.Position;
				}
				centerV						/= m_sectors[ ESubZoneType.Claimed ].Count;
				
				MetaMapSector center		= null;
				float minDistance			= float.MaxValue;
				
				foreach ( MetaMapSector sector in m_sectors[ ESubZoneType.Claimed ].Values )
				{
					float tmp				= Vector3.Distance( sector.Position, centerV );
					
					if ( tmp < minDistance )
					{
						minDistance			= tmp;
						center				= sector;
					}
				}
				
				foreach ( MetaMapSector sector in m_sectors[ ESubZoneType.Claimed ].Values )
				{
					initialRadius			= Mathf.Max( initialRadius, Vector3.Distance( center.Position, sector.Position ) );
				}
				
				Material material 			= m_zoneClaimedHexMesh.renderer.material;
				material.SetVector( "_Center", center.Position );
				material.SetFloat( "_Radius", initialRadius + 0.08f ); 
			
				m_fxBehvaiour			= new MetaMapZoneFXBehaviour( m_zoneClaimedHexMesh );
			}
		}
	}
}
