/*
 * Waits for a click on one named UI object and flashes a highlight on it. Init finds the object,
 * borrowing it from the HUD into Windows if needed, and may make it NGUIUtils.TUTORIAL_SINGULAR.
 * It then builds a hidden highlight from the data and registers onClick. update reveals the
 * highlight after ClientSettings.FtueUIFlashDelay and returns true once the object is clicked.
 * deinit restores the parent, removes the click handler, disposes of the highlight as the data
 * says and clears TUTORIAL_SINGULAR.
 */
using System;
using System.Collections.Generic;
using settings;
using UI;
using Engine;
using UnityEngine;
using utils;
using world;

namespace tutorial
{
	public class WaitForClickOnUI : Action
	{
		private GameObject m_ui;
		private GameObject m_flash;
		private Transform m_originalParent;
		private float m_flashDelay;
		private bool m_clicked;
		private bool m_noDelete;
		private bool m_hide;
		
		public WaitForClickOnUI( Dictionary<string, object> data ) : base( data )
		{
		}
		
		public override void init()
		{
			base.init();
			
			string target = null;
			string widescreen = SettingsReader.getPossibleString( m_data, "WidescreenObject" );
			// WidescreenObject overrides Object only when it is set and the screen is wide.
			if( widescreen != null && ClientSettings.isWideScreen() )
			{
				target = widescreen;
			}
			else
			{
				target = SettingsReader.getPossibleString( m_data, "Object" );
			}
			m_noDelete = SettingsReader.getPossibleBool( m_data, "NoDelete" );
			m_hide = SettingsReader.getPossibleBool( m_data, "Hide" );
			bool noForce = SettingsReader.getPossibleBool( m_data, "NoForce" );
			bool moveToWindows = SettingsReader.getPossibleBool( m_data, "MoveToWindows" );
			int layer = SettingsReader.getPossibleInt( m_data, "HighlightLayer" );
			
			m_ui = GameObject.Find(target);
			
			// Objects that GameObject.Find cannot reach are searched for under the HUD, then moved
			// to Windows and activated. The old parent is kept so deinit can put the object back.
			if(m_ui == null)
			{
				Transform child = UnityUtils.getTransform( NGUIUtils.HUD, target );
				if(child == null)
				{
					Logger.Bomb("Missing ui on HUD prefab ui="+target);
					// When the object is missing, init stops here, leaving no highlight and no
					// click handler.
					return;
				}
				m_ui = child.gameObject;
				m_originalParent = m_ui.transform.parent;
				
				GameObject windows = GameObject.Find("Windows");
				m_ui.transform.parent = windows.transform;
				m_ui.SetActive(true);
			}
			
			if(!noForce)
				NGUIUtils.TUTORIAL_SINGULAR = m_ui;
			
			m_flash = m_ui.highlightButton();
			Vector2 offset = SettingsReader.getPossibleVector2(m_data, "HighlightOffset");
			// A zero offset leaves the highlight where highlightButton placed it.
			if( offset != Vector2.zero )
				m_flash.transform.localPosition += new Vector3(offset.x,offset.y,0);
			
			if( layer != 0 )
				m_flash.SetLayer(layer);
			else
				m_flash.SetLayer(NGUIUtils.LAYER_FOREGROUND);
			
			m_flash.SetActive(false);
			if( moveToWindows )
				m_flash.transform.parent = NGUIUtils.Windows.transform;
			
			int highlightDepth = SettingsReader.getPossibleInt( m_data, "HighlightDepth" );
			if( highlightDepth != 0 )
			{
				UIPanel highlightPanel = m_flash.GetComponent<UIPanel>();
				highlightPanel.depth = highlightDepth;
			}
			int highlightSortOrder = SettingsReader.getPossibleInt( m_data, "HighlightSortOrder" );
			if( highlightSortOrder != 0 )
			{
				UIPanel highlightPanel = m_flash.GetComponent<UIPanel>();
				highlightPanel.sortingOrder = highlightSortOrder;
			}
			
			NGUIUtils.addClick( m_ui, onClick );
			m_clicked = false;
			
			m_flashDelay = ClientSettings.FtueUIFlashDelay;
		}
		
		public override void deinit()
		{
			if(m_ui != null)
			{
				if(m_originalParent != null)
				{
					m_ui.transform.parent = m_originalParent;
					m_originalParent = null;
				}
				NGUIUtils.addClick( m_ui, onClick, false );
				m_ui = null;
			}
			
			if(m_flash != null)
			{
				// With NoDelete the highlight survives the step and is hidden only if Hide is set.
				if(!m_noDelete)
					GameObject.Destroy(m_flash);
				if(m_hide)
					m_flash.SetActive(false);
				m_flash = null;
			}
			
			NGUIUtils.TUTORIAL_SINGULAR = null;
			
			base.deinit();
		}

		public override bool update( float time )
		{
			base.update(time);
			
			if( m_clicked )
				return true;
			
			// For example, a delay of 1 with 0.25-second updates shows the highlight on the fourth
			// update. The countdown then stops once it is at or below zero.
			if(m_flashDelay > 0)
			{
				m_flashDelay -= time;
				if(m_flashDelay <= 0)
				{
					if(m_flash != null)
						m_flash.SetActive(true);
				}
			}
			
			return false;
		}
		
		private void onClick()
		{
			m_clicked = true;
		}
	}
}
