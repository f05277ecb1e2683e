namespace zonewar
{
	/// <summary>
	/// Events of the zone war sandbox: the camera zooming and a sector being picked.
	/// </summary>
	public class ZoneWarSandboxDispatcher
	{
		public static ZoneWarSandboxDispatcher Instance = new ZoneWarSandboxDispatcher();

		public delegate void onEvent();
		public delegate void onSector(int sectorID);

		public onEvent OnCameraZoomInStart;
		public onEvent OnCameraZoomOutStart;
		public onSector OnSectorSelected;
	}
}
