/*
 * Holds every map sector in a 120 by 14 grid that wraps horizontally, groups sectors into zones
 * keyed by the upper bits of the sector ID, and keeps a disk cache of sector geometry. Each sector
 * is first registered from its SectorData, which creates its zone and loads or builds its
 * geometry. BakeZones then welds and saves when the cache changed, and AddSector hands a
 * registered sector to its zone. After PostInit, sector update events make the zone reclassify the
 * sector, and LateUpdate updates every zone and rebuilds the dirty ones.
 */
using UnityEngine;
using System.Collections.Generic;
using world;

namespace metaMap.zone
{
    public class MetaMapZoneManager : MonoBehaviour
    {
// VARS /////////////////////////////////////////////////////////////////////////////////////////////////////////
        
// Public Vars
        public static MetaMapZoneManager Instance       = null;
		
// Private Vars
		private Dictionary<int, MetaMapZone> m_zone;
        private MetaMapSector[,] m_sectorArray;
		private Dictionary<int, MetaMapSector> m_sectorList;
        private SerializerManager<SectorSerializer> m_serializer;

// METHODS //////////////////////////////////////////////////////////////////////////////////////////////////////

		void Awake()
		{
			// Set here so zones can reach the grid for neighbour lookups.
			Instance 				            = this;
			
			m_zone 					            = new Dictionary<int, MetaMapZone>();
            m_sectorArray                      = new MetaMapSector[ 120, 14 ];
            m_sectorList                       = new Dictionary<int, MetaMapSector>();
            m_serializer                       = new SerializerManager<SectorSerializer>("MetaMapSectors", true);
		}
		
		public void PostInit()
		{
			MetaMapDispatcher.Instance.OnSectorUpdated += onSectorUpdated;

		}
		
		void OnDestroy()
		{
			foreach ( KeyValuePair<int, MetaMapZone> pair in m_zone )
			{
				pair.Value.dispose();
			}
			
			m_zone 					            = null;
			m_sectorArray                       = null;
			m_sectorList                        = null;
			m_serializer                        = null;
			
			if ( MetaMapDispatcher.Instance != null )
			{
				MetaMapDispatcher.Instance.OnSectorUpdated -= onSectorUpdated;
			}
		}
		
        /// <summary>
        /// Maps a direction from 0 to 5 to a neighbouring cell in a column-offset hex layout.
        /// Columns for which IsOdd holds reach different rows than the rest: direction 0 is (x - 1,
        /// y) when IsOdd(x) holds and (x - 1, y - 1) otherwise. Directions outside 0 to 5 return
        /// null.
        /// </summary>
        public MetaMapSector GetNeighborSectorByIndex(int x, int y, int index)
        {
            if (index < 0 || index > 5)
            {
                return null;
            }
			
			bool isOdd = MetaMapManager.IsOdd(x);
            
            switch (index)
            {
                case 0:
                {
                    if (isOdd)
                    {
						return GetSector(x - 1, y);
                    }
                    return GetSector(x - 1, y - 1);
                }
                case 1:
                {
						return GetSector(x, y - 1);
                }
                case 2:
                {
                    if (isOdd)
                    {
						return GetSector(x + 1, y);
                    }
                    return GetSector(x + 1, y - 1);
                }
                case 3:
                {
                    if (isOdd)
                    {
						return GetSector(x + 1, y + 1);
                    }
                    return GetSector(x + 1, y);
                }
                case 4:
                {
						return GetSector(x, y + 1);
                }
                case 5:
                {
                    if (isOdd)
                    {
						return GetSector(x - 1, y + 1);
                    }
                    return GetSector(x - 1, y);
                }
            }
            return null;
        }
		
		public MetaMapSector GetSector(int x, int y)
        {
			// Columns wrap, so -1 maps to 119 and 120 to 0. Rows don't wrap and return null
			// outside 0 to 13.
			while ( x < 0 )
			{
				x += 120;
			}
			
			while ( x >= 120 )
			{
				x -= 120;
			}
			
			if ( y < 0 || y >= 14 )
			{
				return null;	
			}		
			
			return m_sectorArray[ x, y ];
		}
		
        /// <summary>
        /// The ID map keeps the first sector registered for an ID, while the grid cell takes the
        /// latest one.
        /// </summary>
        public void RegisterSector(MetaMapSector sector)
        {
            if (!m_sectorList.ContainsKey(sector.ID))
            {
                m_sectorList.Add(sector.ID, sector);
            }

            m_sectorArray[sector.X, sector.Y] = sector;            
        }
		
        private void WeldAllHexes()
        {
            // Each sector is welded against up to six existing neighbours, fewer on the top and
            // bottom rows or beside empty cells.
            foreach (MetaMapSector sector2 in m_sectorArray)
            {
                if (sector2 == null)
                {
                    continue;
                }
                
                List<MetaMapSector> neighbors = new List<MetaMapSector>();
                
                for (int i = 0; i < 6; ++i)
                {
                    MetaMapSector neighbor = GetNeighborSectorByIndex(sector2.X, sector2.Y, i);
                    
                    if (neighbor != null)
                    {
                        neighbors.Add(neighbor);
                    }
                }  
				
                MeshUtils.WeldHex(sector2, neighbors, 0.01f);
            }
        }

		public void BakeZones()
		{
          	// RegisterSector sets this when any sector was missing from the cache, so welding and
          	// saving happen only then.
          	if (m_serializer.DiskCacheOutOfDate)
        	{
				WeldAllHexes();
				
	            foreach (MetaMapSector sector in m_sectorArray)
	            {
	                if (sector != null)
	                {
	                    m_serializer.AddToCache("" + sector.ID, sector.Serialize());
	                }
	            }
				
	            m_serializer.Save( string.Empty, null );
			}
		}
		
		public void RegisterSector( MetaMapManager.SectorData sectorData )
		{
			// The zone ID is the sector ID shifted right by 16 bits, so 0x30005 gives zone 3.
			int zoneId                          = sectorData.Id >> 16;

			if (!m_zone.ContainsKey(zoneId))
			{
				m_zone.Add(zoneId, new MetaMapZone(zoneId, gameObject.transform));
			}
			
			MetaMapSector newSector;
			
			// A cache miss builds the sector from its data and marks the cache for BakeZones; a
			// hit rebuilds the sector from the cached serializer.
			if (!m_serializer.ContainsKey("" + sectorData.Id))
			{
				m_serializer.DiskCacheOutOfDate = true;
				newSector                      	= new MetaMapSector(sectorData);
                m_serializer.AddToCache("" + sectorData.Id, new SectorSerializer(newSector));
			}
			else
			{
			   newSector                        = m_serializer.Get("" + sectorData.Id).Deserialize();
			}
			
			// Data and type are set after either path. The type stays Empty until AddSector
			// classifies the sector.
			newSector.SectorData                = sectorData;
			newSector.ZoneType					= ESubZoneType.Empty;
			
			Instance.RegisterSector(newSector);
		}
        
        public void AddSector(MetaMapManager.SectorData sectorData)
        {  
			int zoneId                          = sectorData.Id >> 16;
            // Looks up the sector that RegisterSector stored, so this must come after that ID has
            // been registered.
            m_zone[zoneId].AddSector(m_sectorList[sectorData.Id]);
        }
		
		public static ESubZoneType GetSectorSubZoneType( MetaMapManager.SectorData sectorData )
		{
			MetaData metaData					= MetaData.getMetaData(UserSerialization.ELocation.Home);
			
			return metaData.getSectorZoneType( sectorData.Id );
		}
		
		void LateUpdate()
		{
			foreach ( KeyValuePair<int, MetaMapZone> p in m_zone )
			{
				p.Value.Update();
				// A zone marked dirty is rebuilt in the same frame.
				if ( p.Value.IsDirty )
				{
					p.Value.RebuildMeshes();
				}
			}
		}
		
		void onSectorUpdated( object data )
		{
			// The event payload is a boxed sector ID.
			int id = (int)data;
			
			int zoneId = id >> 16;
			
			m_zone[ zoneId ].UpdateSector( id );
		}
    }
}
