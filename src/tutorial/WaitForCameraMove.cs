/*
 * Returns true once the world camera has moved at least Distance away from where it was at init.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using world;

namespace tutorial
{
	public class WaitForCameraMove : Action
	{
		private Vector3 m_anchor;
		private float m_distance;
		
		public WaitForCameraMove( Dictionary<string, object> data ) : base( data )
		{
		}
		
		public override void init()
		{
			base.init();
			
			m_anchor = WorldCamera.instance.Position;
			m_distance = settings.SettingsReader.getPossibleFloat( m_data, "Distance" );
		}

		public override bool update( float time )
		{
			// This is the straight-line distance from the anchor, so moving away and coming back
			// does not count.
			float dist = Vector3.Distance( m_anchor, WorldCamera.instance.Position );
			if( dist >= m_distance )
				return true;
			
			base.update(time);
			return false;
		}
	}
}
