/*
 * Returns true once the world camera comes within Radius of the named object's position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using world;

namespace tutorial
{
	public class WaitForCameraLookAt : Action
	{
		private Vector3 m_position;
		private float m_radius;
		
		public WaitForCameraLookAt( Dictionary<string, object> data ) : base( data )
		{
		}
		
		public override void init()
		{
			base.init();
			
			string target = settings.SettingsReader.getPossibleString( m_data, "Object" );
			m_radius = settings.SettingsReader.getPossibleFloat( m_data, "Radius" );
			GameObject obj = Engine.ObjectManager.instance.getObject( target );
			// The position is taken once at init, so later movement of the object is not followed.
			m_position = obj.transform.position;
		}

		public override bool update( float time )
		{
			float dist = Vector3.Distance( m_position, WorldCamera.instance.Position );
			if( dist <= m_radius )
				return true;
			
			base.update(time);
			return false;
		}
	}
}
