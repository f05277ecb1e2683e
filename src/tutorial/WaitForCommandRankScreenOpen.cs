/*
 * Returns true after UIDispatcher raises OnCommandRankScreenOpen, subscribing in init and
 * unsubscribing in deinit.
 */
using System;
using System.Collections.Generic;
using UI;

namespace tutorial
{
	public class WaitForCommandRankScreenOpen : Action
	{
		private bool m_done;
		
		public WaitForCommandRankScreenOpen( Dictionary<string, Object> data ) : base( data )
		{
		}
		
		public override void init()
		{
			base.init();
			
			m_done = false;
			UIDispatcher.Instance.OnCommandRankScreenOpen += onCommandRankScreenOpen;
		}
		
		public override void deinit()
		{
			// Unsubscribing before base.deinit keeps a later opening of that screen from setting
			// m_done on this step.
			UIDispatcher.Instance.OnCommandRankScreenOpen -= onCommandRankScreenOpen;
			
			base.deinit();
		}

		public override bool update( float time )
		{
			base.update(time);
			
			return m_done;
		}
		
		private void onCommandRankScreenOpen()
		{
			m_done = true;
		}
	}
}
