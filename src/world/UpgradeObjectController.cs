/*
 * Holds the shared upgrade types: an event delegate that takes a target, a new template and an
 * instant flag, and a pair of target and template.
 */
namespace world
{
	public class UpgradeObjectController
	{
		public delegate void OnEvent(UnityEngine.GameObject target, settings.ObjectTemplate newTemplate, bool instant);

		public delegate UnityEngine.GameObject OnUpgrade(UpgradeData data);

		public class UpgradeData
		{
			public settings.ObjectTemplate NewTemplate;
			public UnityEngine.GameObject Target;
		}
	}
}
