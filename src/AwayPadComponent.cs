/// <summary>
/// Pad variant whose Killed calls killShip with zero, and whose multiplier update does nothing.
/// </summary>
public class AwayPadComponent : HomePadComponent {
	public static bool CHILD_LINK = false;
	
	private void Killed() {
		killShip( 0.0f );	
	}

	override protected void updateMultiplier() {
		
	}
}
