/*
 * Returns true after any meta-map sector is touched up, through MetaMapDispatcher's
 * OnSectorTouchUp event.
 */
using System;
using System.Collections.Generic;
using metaMap;
using UnityEngine;
using world.tutorial;

namespace tutorial
{
	public class WaitForClickOnSector : Action
	{
		private bool m_done;
		
		public WaitForClickOnSector( Dictionary<string, object> data ) : base( data )
		{
		}

		public override void init()
		{
			base.init();
			
			m_done = false;
			MetaMapDispatcher.Instance.OnSectorTouchUp += onSectorClicked;
		}
		
		public override void deinit()
		{
			// Unsubscribing here keeps later sector touches from reaching this step.
			MetaMapDispatcher.Instance.OnSectorTouchUp -= onSectorClicked;
			
			base.deinit();
		}

		public override bool update( float time )
		{
			base.update(time);
			
			return m_done;
		}
		
		private void onSectorClicked(GameObject sector)
		{
			m_done = true;
		}
	}
}
