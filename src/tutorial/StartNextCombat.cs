/*
 * On the first update, picks a target from the home player's InitialTargets, loads it, and returns
 * true.
 */
using System;
using System.Collections.Generic;
using combat;
using UI;
using UnityEngine;
using world;

namespace tutorial
{
	public class StartNextCombat : Action
	{
		public StartNextCombat( Dictionary<string, object> data ) : base( data )
		{
		}
		
		public override bool update( float time )
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			settings.Tutorial.InitialTarget target = settings.Tutorial.getTarget(player.InitialTargets);
			settings.Tutorial.loadTarget(target);
			return true;
		}
	}
}
