/*
 * On init, looks up the sequence template whose id is the step's Id value and executes it.
 */
using System;
using System.Collections.Generic;

namespace tutorial
{
	public class StartSequence : Action
	{
		public StartSequence( Dictionary<string, Object> data ) : base( data )
		{
		}
		
		public override void init()
		{
			base.init();
			
			string id = settings.SettingsReader.getPossibleString( m_data, "Id" );
			
			settings.TutorialSequences.SequenceTemplate sequence = settings.TutorialSequences.getSequence( id );
			sequence.execute(-1);
		}
	}
}
