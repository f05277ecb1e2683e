namespace world.ui.mechbay
{
	/// <summary>
	/// Guards the research tree's popups.
	/// </summary>
	public static class ResearchUnlockController
	{
		/// <summary>
		/// No popup opens while a button of the tree plays its completion animation, as the page is
		/// refreshed when it ends.
		/// </summary>
		public static bool CanOpenResearchPopup()
		{
			return !MechUpgradeGrid.IS_ANIMATING_UPGRADE;
		}
	}
}
