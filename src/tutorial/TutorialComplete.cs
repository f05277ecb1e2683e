/*
 * On the first update, marks the tutorial id from its Id value complete for the home player and
 * returns true.
 */
using System;
using System.Collections.Generic;

namespace tutorial
{
	public class TutorialComplete : Action
	{
		public TutorialComplete( Dictionary<string, Object> data ) : base( data )
		{
		}
		
		public override bool update( float time )
		{
			base.update(time);
			
			int id = settings.SettingsReader.getPossibleInt( m_data, "Id" );
			world.Player.getPlayer(world.UserSerialization.ELocation.Home).TutorialData.complete( id, false );
			
			return true;
		}
	}
}
