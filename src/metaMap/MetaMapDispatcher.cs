using UnityEngine;

namespace metaMap
{
	/// <summary>
	/// Hub of meta map events; handlers subscribe to the public delegates and the map raises them.
	/// </summary>
	public class MetaMapDispatcher
	{
		public static MetaMapDispatcher Instance = new MetaMapDispatcher();

		public delegate void onEvent();
		public delegate void onSectorEvent(GameObject sector);

		// The camera's moves between the world, zone and sector views.
		public onEvent OnZoneToSector;
		public onEvent OnSectorToZone;
		public onEvent OnZoneToWorld;
		public onEvent OnWorldToZone;

		public onSectorEvent OnSectorTouchDown;
		public onSectorEvent OnSectorTouchUp;
	}
}
