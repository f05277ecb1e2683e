using UnityEngine;
using settings;

namespace units.states
{
	/// <summary>
	/// Hub of the units' state events. Every event names the object it is about by its instance id;
	/// the handlers subscribe to the public delegates and check the id. The ref events are queries:
	/// a handler that owns the id writes its answer into data.
	/// </summary>
	public class StateDispatcher
	{
		public static StateDispatcher instance = new StateDispatcher();

		public delegate void onEvent(int id, object data);
		public delegate void onRefEvent(int id, ref object data);
		public delegate void onStringEvent(int id, string data);
		public delegate void onSourceEvent(int id, int source, object data);
		public delegate void onTemplateEvent(ObjectTemplate template);
		public delegate void onCapTestEvent(string inventory, ref bool handled);
		/// <summary>
		/// Sets or clears an animation mode of a rig; time clears it after one clip, seconds after
		/// that many seconds.
		/// </summary>
		public delegate void onSetAnimationEvent(int id, MechAnimController.EMode mode, bool set, bool time = false, float seconds = -1f);

		public onSetAnimationEvent OnSetAnimation;
		public onEvent OnSpeedModifierUpdated;
		public onEvent OnSetDestination;
		public onStringEvent OnStateEvent;

		public onEvent OnEnterGame;
		public onEvent OnReinforce;
		public onStringEvent OnReinforceCancel;
		public onRefEvent OnMechKilled;
		public onEvent OnRestore;
		public onEvent OnDestroyed;

		public onEvent OnBuilt;
		public onRefEvent OnBuilding;
		public onEvent OnUpgraded;
		public onRefEvent OnUpgrading;
		public onTemplateEvent OnTemplateUpgraded;
		public onRefEvent OnGetSupportQueue;
		public onEvent OnBypass;
		public onRefEvent OnGetBypassCost;
		public onCapTestEvent OnCapTest;

		public onEvent OnBeamInAngle;
		public onSourceEvent OnBeamEnable;

		public static void setAnimation(int id, MechAnimController.EMode mode, bool set)
		{
			setAnimation(id, mode, set, false, -1f);
		}

		public static void setAnimation(int id, MechAnimController.EMode mode, bool set, bool time)
		{
			setAnimation(id, mode, set, time, -1f);
		}

		public static void setAnimation(int id, MechAnimController.EMode mode, bool set, float seconds)
		{
			setAnimation(id, mode, set, false, seconds);
		}

		public static void setAnimation(int id, MechAnimController.EMode mode, bool set, bool time, float seconds)
		{
			if (instance.OnSetAnimation != null)
			{
				instance.OnSetAnimation(id, mode, set, time, seconds);
			}
		}

		/// <summary>
		/// True while the object of that id is being built: its build state answers OnBuilding.
		/// </summary>
		public static bool isBuilding(int id)
		{
			return ask(instance.OnBuilding, id);
		}

		public static bool isUpgrading(int id)
		{
			return ask(instance.OnUpgrading, id);
		}

		/// <summary>
		/// True for a rig that waits off the field as a reinforcement.
		/// </summary>
		public static bool isReinforcement(int id)
		{
			Engine.ObjectManager.Entry entry = Engine.ObjectManager.instance.getEntry(id);
			PlayerAI ai = entry != null ? entry.unitAi as PlayerAI : null;
			return ai != null && ai.Reinforcement;
		}

		private static bool ask(onRefEvent query, int id)
		{
			if (query == null)
			{
				return false;
			}
			object result = false;
			query(id, ref result);
			return result is bool && (bool)result;
		}
	}
}
