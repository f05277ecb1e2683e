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
		/// changed it.
		/// </summary>
		public static void collect(GameObject target)
		{
			if (target == null || WorldDispatcher.instance == null || WorldDispatcher.instance.onObjectCollect == null)
			{
				return;
			}

			bool save = false;
			WorldDispatcher.instance.onObjectCollect(target.GetInstanceID(), ref save);
			if (save)
			{
				UserSerialization.savePlayerForCache();
			}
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
