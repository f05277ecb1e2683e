namespace world
{
	/// <summary>
	/// The layer at rest while scouting an enemy base before the attack: there is nothing to select
	/// yet, so a press on the ground only moves the camera.
	/// </summary>
	public class ScoutIdle : WaitForGroundStart
	{
	}
}
