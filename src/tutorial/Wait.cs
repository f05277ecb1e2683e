/*
 * Waits for the Seconds value from its data, counting down by each update's time.
 */
using System;
using System.Collections.Generic;

namespace tutorial
{
	public class Wait : Action
	{
		private float m_timeout;
		
		public Wait( Dictionary<string, Object> data ) : base( data )
		{
		}
		
		public override void init()
		{
			base.init();
			
			m_timeout = settings.SettingsReader.getPossibleFloat( m_data, "Seconds" );
		}

		public override bool update( float time )
		{
			// For example, Seconds 2 with 0.5-second updates returns true on the fourth call.
			m_timeout -= time;
			if( m_timeout <= 0 )
				return true;
			return false;
		}
	}
}
