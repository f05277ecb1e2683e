/*
 * Returns true after CombatDispatcher raises OnCombatStart while subscribed between init and
 * deinit.
 */
using System;
using System.Collections.Generic;
using combat;

namespace tutorial
{
	public class WaitForCombatStart : Action
	{
		private bool m_done;
		
		public WaitForCombatStart( Dictionary<string, Object> data ) : base( data )
		{
		}
		
		public override void init()
		{
			base.init();
			
			m_done = false;
			CombatDispatcher.instance.OnCombatStart += onCombatStart;
		}
		
		public override void deinit()
		{
			// Removing the handler here stops a later combat start from reaching this step.
			CombatDispatcher.instance.OnCombatStart -= onCombatStart;
			
			base.deinit();
		}

		public override bool update( float time )
		{
			base.update(time);
			
			return m_done;
		}
		
		private void onCombatStart()
		{
			m_done = true;
		}
	}
}
