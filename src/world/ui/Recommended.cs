using UnityEngine;
using world.alliance;

namespace world.ui
{
	/// <summary>
	/// The alliances recommended to the player on the join page: those of the player's region
	/// that can be joined and ask for no more than the player's rating, down to
	/// AllianceRecommendedRatingDelta below it.
	/// </summary>
	public class Recommended : JoinScreen
	{
		public Recommended(Join join) : base(join)
		{
		}

		public override string Name
		{
			get { return "Alliance Recommended"; }
		}

		public override void init(OnEvent onStart, OnEvent onComplete)
		{
			onStart(true);
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int minRating = Mathf.Max(0, player.Rating - settings.ClientSettings.AllianceRecommendedRatingDelta);
			Alliance.find(string.Empty, settings.Regions.getDeviceRegion(), minRating, true, delegate(AllianceResult result) {
				setAlliances(result.isOK() ? Alliance.LastSearchResult : null);
				onComplete(result.isOK());
			});
		}
	}
}
