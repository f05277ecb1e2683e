/*
 * Returns true once ObjectManager's count for the Template value equals Count, polling about every
 * half second.
 */
using System;
using System.Collections.Generic;
using units;
using Engine;
using settings;
using UI;
using UnityEngine;
using utils;
using world;

namespace tutorial
{
	public class WaitForCount : Action
	{
		private string m_template;
		private float m_timeout;
		private int m_count;
		
		public WaitForCount( Dictionary<string, object> data) : base (data)
		{
		}
		
		public override void init()
		{
			base.init();
			
			m_template = SettingsReader.getPossibleString( m_data, "Template" );
			m_count = SettingsReader.getPossibleInt( m_data, "Count" );
		}

		public override bool update( float time )
		{
			base.update(time);
			
			// m_timeout starts at zero, so the first update counts at once, and with 0.25-second
			// updates a count then happens every second call. An exact match is needed, so
			// overshooting Count keeps waiting.
			m_timeout -= time;
			if( m_timeout <= 0 )
			{				
				m_timeout = 0.5f;
				int count = ObjectManager.instance.count(m_template,true,true);
				if( count == m_count )
				{
					return true;
				}
			}
			
			return false;
		}				
	}
}
