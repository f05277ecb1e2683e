/*
 * Tutorial action that forces a battle win on each update. It sends a very large damage value to
 * the MainHull object, or calls CombatTimer.cheatWin when no such object exists.
 */
using System;
using System.Collections.Generic;
using combat;
using Engine;
using UnityEngine;

namespace tutorial
{
    public class WinBattle : Action
    {       
        public WinBattle(Dictionary<string, object> data) : base(data)
	    {
	    }

        public override bool update(float time)
        {
 	        GameObject mainHull = ObjectManager.instance.getObject("MainHull", true);
            if (mainHull != null)
            {
                BodyModule.DamageInfo dinfo = new BodyModule.DamageInfo(987654340f, 0, 0f); 
                mainHull.SendMessage(BodyModule.DAMAGE, dinfo, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                CombatTimer.cheatWin();
            }

            // Whether the action finishes is left to the base Action update.
            return base.update(time);
        }
    }
}
