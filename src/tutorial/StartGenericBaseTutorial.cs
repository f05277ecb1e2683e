/*
 * Starts the generic base tutorial sequence on the first update and returns true at once.
 */
using System;
using System.Collections.Generic;
using settings;

namespace tutorial
{
	public class StartGenericBaseTutorial : Action
	{
		public StartGenericBaseTutorial( Dictionary<string, Object> data ) : base( data )
		{
		}
		
		public override bool update( float time )
		{
			TutorialSequences.startGenericBaseTutorial();
			return true;
		}
	}
}
