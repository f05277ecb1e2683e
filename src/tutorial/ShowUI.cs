/*
 * On init, either shows only the HUD children named Panel and Timer or sets one named HUD or
 * window element active or inactive, as the step's data says.
 */
using System;
using System.Collections.Generic;
using Engine;
using settings;
using UnityEngine;
using utils;

namespace tutorial
{
	public class ShowUI : Action
	{
		private Transform m_ui;
		public ShowUI( Dictionary<string, object> data ) : base( data )
		{
		}
		
		public override void init()
		{
			base.init();
			
			string name = SettingsReader.getPossibleString( m_data, "Name" );
			bool active = SettingsReader.getPossibleBool( m_data, "Active" );
			bool targetPlayer = SettingsReader.getPossibleBool( m_data, "TargetPlayer" );
			if(targetPlayer)
			{
				NGUIUtils.HUD.SetActive(true);
				foreach (Transform child in NGUIUtils.HUD.transform)
				{
					bool childActive = child.name == "Panel" || child.name == "Timer";
					child.gameObject.SetActive( childActive );
				}
			}
			else
			{
				// The HUD is searched first, and Windows is tried only when no HUD child has that
				// name.
				m_ui = ( UnityUtils.getTransform( NGUIUtils.HUD, name ) );
				if( m_ui == null )
					m_ui = ( UnityUtils.getTransform( NGUIUtils.Windows, name ) );
				m_ui.gameObject.SetActive( active );
			}
		}
	}
}
