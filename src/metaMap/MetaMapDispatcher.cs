using UnityEngine;

namespace metaMap
{
	/// <summary>
	/// Hub of the meta map's events; handlers subscribe to the public delegates and the map raises them.
	/// </summary>
	public class MetaMapDispatcher
	{
		public static MetaMapDispatcher Instance = new MetaMapDispatcher();

		public delegate void onEvent();
		public delegate void onSector(GameObject sector);

		// Zoom level changes: sector view, zone view, whole world.
		public onEvent OnZoneToSector;
		public onEvent OnSectorToZone;
		public onEvent OnZoneToWorld;
		public onEvent OnWorldToZone;

		public onSector OnSectorTouchDown;
		public onSector OnSectorTouchUp;
	}
}
