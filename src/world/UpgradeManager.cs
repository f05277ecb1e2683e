/*
 * Keeps one upgrade marker per upgradable object, refreshing every three seconds of summed update
 * time or on the next update after a player UI event. Each refresh fetches the current upgradable
 * ids, creates markers for new ids and destroys markers whose ids dropped out.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;
using UI;
using utils;
using units;
using settings;

namespace world
{
	public class UpgradeManager
	{
		private List<int> m_upgradable;
		private Dictionary<int, GameObject> m_bots;
		private HashSet<int> m_toRemove;
		/// <summary>
		/// Starts at zero, so the first update refreshes at once.
		/// </summary>
		private float m_timeout = 0f;
		
		public UpgradeManager()
		{
			m_upgradable = new List<int>();
			m_bots = new Dictionary<int, GameObject>();
			m_toRemove = new HashSet<int>();
			
			UIDispatcher.Instance.OnUpdatePlayerUI += onUpdatePlayerUI;
		}
		
		public void dispose()
		{
			UIDispatcher.Instance.OnUpdatePlayerUI -= onUpdatePlayerUI;
			
			m_upgradable.Clear();
			m_bots.Clear();
			m_toRemove.Clear();
			
			m_upgradable = null;
			m_bots = null;
			m_toRemove = null;
		}
		
		public void update(float time)
		{
			m_timeout -= time;
			if( m_timeout <= 0f )
			{
				m_timeout = 3f;
				
				m_upgradable.Clear();
				ObjectManager.instance.getUpgradableObjects( m_upgradable );
				foreach( int id in m_upgradable )
				{
					if( !m_bots.ContainsKey( id ) )
					{
						var entry = ObjectManager.instance.getEntry( id );
						if( entry != null )
						{
							var t = UnityUtils.getTransform( entry.obj, "Pristine" );
							if( t != null )
							{
								var h = UnityUtils.renderHeight( entry.obj );
								var smdm = entry.obj.GetComponent< StoredDataModule >();
								if( smdm != null )
								{
									h += smdm.getTemplate().UIOffset;
								}
								
								// Marker height is the render height plus the template's UIOffset
								// when a StoredDataModule exists; objects lacking a "Pristine"
								// child get no marker and are retried next refresh.
								m_bots[ id ] = UnitFactory.CreateUpgradeMarker( t.gameObject, new Vector3( 0f, h, 0f ) );
							}
						}
					}
				}
				
				foreach( var kvp in m_bots )
				{
					if( !m_upgradable.Contains( kvp.Key ) )
					{
						m_toRemove.Add( kvp.Key );
					}
				}
				
				// Ids are gathered first because m_bots cannot change while being enumerated.
				if( m_toRemove.Count > 0 )
				{
					foreach( int id in m_toRemove )
					{
						GameObject.Destroy( m_bots[ id ] );
						m_bots.Remove( id );
					}
					
					m_toRemove.Clear();
				}
			}
		}
		
		private void onUpdatePlayerUI()
		{
			// Defers the rebuild to the next update.
			m_timeout = 0f;
		}
	}
}
