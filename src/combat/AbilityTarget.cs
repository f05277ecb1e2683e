/*
 * Wraps one "TargetFocused" UI marker linked to an object id and places it by converting a world
 * point to NGUI screen space. create must run before the instance position methods, and dispose
 * destroys the marker and nulls it.
 */
using System.Collections.Generic;
using UnityEngine;
using Engine;
using utils;


namespace combat
{
	public class AbilityTarget
	{		
		public GameObject target;
		public Vector3 position;
		public int objId;
		
		public AbilityTarget ()
		{
		}
		
		public void create()
		{
			target = UnityUtils.createUIObject("UI/TargetFocused");
		}
		
		public void dispose()
		{
			if (target != null)
			{
				GameObject.Destroy(target);
				target = null;
			}
		}
		
		public void setPosition(ObjectManager.Store targetStore)
		{
			Vector3 pos = targetStore.position;
			// Adds the unit's bounds centre so the marker sits on the body instead of at its
			// ground position.
			pos += targetStore.unitAi.BoundsCenter;
			updatePosition(pos);
		}
		
		public void updatePosition(Vector3 pos)
		{
			target.transform.localPosition = NGUIUtils.convertToScreen(pos);
		}
		
		static public void updatePosition(GameObject obj, Vector3 pos)
		{
			obj.transform.localPosition = NGUIUtils.convertToScreen(pos);
		}
		
		/// <summary>
		/// Scale starts at 1 and gains 0.25 for each list entry with this id, so three matching
		/// entries give 1.75 on every axis.
		/// </summary>
		static public Vector3 getScale(int id, List<AbilityTarget> list)
		{
			float scale = 1;
			foreach (AbilityTarget target in list)
			{
				if (target.objId == id)
				{
					scale += 0.25f;
				}
			}
			return Vector3.one*scale;
		}
		
	}
}
