/*
 * Waits for a tap on the named object, which a TutorialObjectClick layer reports by calling
 * OnContinue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using world;

namespace tutorial
{
	public class WaitForClickOnObject : Action
	{
		private bool m_done;
		
		public WaitForClickOnObject( Dictionary<string, object> data ) : base( data )
		{
		}

		public override void init()
		{
			base.init();
			
			m_done = false;
			string target = settings.SettingsReader.getPossibleString( m_data, "Object" );
			GameObject obj = Engine.ObjectManager.instance.getObject( target );
			// All existing layers are removed first, so the click layer is left alone on the
			// current LayerManager.
			LayerManager.Current.removeAll();
			LayerManager.Current.addLayer(new world.tutorial.TutorialObjectClick( OnContinue, obj ));
		}

		public override bool update( float time )
		{
			return m_done;
		}
		
		private void OnContinue()
		{
			m_done = true;
		}
	}
}
