/*
 * Returns true after CombatDispatcher raises OnCombatComplete while subscribed between init and
 * deinit.
 */
using System;
using System.Collections.Generic;
using combat;

namespace tutorial
{
	public class WaitForCombatEnd : Action
	{
		private bool m_done;
		
		public WaitForCombatEnd( Dictionary<string, Object> data ) : base( data )
		{
		}
		
		public override void init()
		{
			base.init();
			
			m_done = false;
			CombatDispatcher.instance.OnCombatComplete += onCombatComplete;
		}
		
		public override void deinit()
		{
			// Removing the handler here stops a later combat end from reaching this step.
			CombatDispatcher.instance.OnCombatComplete -= onCombatComplete;
			
			base.deinit();
		}

		public override bool update( float time )
		{
			base.update(time);
			
			return m_done;
		}
		
		private void onCombatComplete()
		{
			m_done = true;
		}
	}
}
