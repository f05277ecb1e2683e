using System.Collections.Generic;
using UnityEngine;

using settings;
using utils;
using world;

namespace Engine.Patterns.Subscription
{
	/// <summary>
	/// Helpers the structure menus use on a structure's state.
	/// </summary>
	public static class StateUtils
	{
		// The local notification kind of a finished structure upgrade.
		private const int NOTIFICATION_STRUCTURE_UPGRADED = 11;

		/// <summary>
		/// Collects what the structure holds, as a tap on it would, and keeps the player if that
		/// changed it; the server hears what was collected and where the production starts again.
		/// </summary>
		public static void collect(GameObject target)
		{
			if (target == null || WorldDispatcher.instance == null || WorldDispatcher.instance.onObjectCollect == null)
			{
				return;
			}

			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int[] before = player.resources();
			bool save = false;
			WorldDispatcher.instance.onObjectCollect(target.GetInstanceID(), ref save);
			if (save)
			{
				int[] after = player.resources();
				int[] amount = new int[after.Length];
				for (int i = 0; i < after.Length; ++i)
				{
					amount[i] = after[i] - before[i];
				}
				rpc.World.collect(entry(target), amount, after);
				UserSerialization.savePlayerForCache();
			}
		}

		/// <summary>
		/// The structure's entry as WorldSerializer saves it (game id, "x,y,z,yaw" and what its
		/// components add, such as its state), once its state machine has moved on from what just
		/// happened to it (a collection, a build finished at once).
		/// </summary>
		public static Dictionary<string, object> entry(GameObject target)
		{
			units.StateMachineAI ai = target.GetComponent<units.StateMachineAI>();
			if (ai != null && ai.StateMachine != null && ai.StateMachine.CurrentState != null)
			{
				ai.StateMachine.update(0f);
			}
			Vector3 pos = target.transform.position;
			Dictionary<string, object> data = new Dictionary<string, object>() {
				{"i", Engine.ObjectManager.instance.getGameId(target.GetInstanceID())},
				{"p", System.FormattableString.Invariant($"{pos.x},{pos.y},{pos.z},{(int)target.transform.rotation.eulerAngles.y}")}
			};
			target.SendMessage("Serialize", data, SendMessageOptions.DontRequireReceiver);
			return data;
		}

		/// <summary>
		/// Tells the player, by a local notification, when the structure's upgrade (to the template
		/// after this one) is done: after the next template's build time.
		/// </summary>
		public static void createCapStructureUpgradedNotification(ObjectTemplate template, int id)
		{
			string nextId = UpgradeMatrix.getNext(template.Id);
			if (nextId == null || !ObjectTemplate.Templates.ContainsKey(nextId))
			{
				return;
			}

			ObjectTemplate next = ObjectTemplate.Templates[nextId];
			string text = Localizer.lookup("notifications", "StructureUpgraded", Localizer.sub("value", next.Name));
			Platform.NotificationsManager.ScheduleLocalNotification(text, next.BuildTime, Platform.NotificationsManager.getKey(NOTIFICATION_STRUCTURE_UPGRADED, id.ToString(), 0), false);
		}
	}
}
