using System;
using System.Collections.Generic;

using world.ui;

/// <summary>
/// Asking the player to rate the game, kept in the player blob under "rg" (Player.PLAYER_RATE_GAME)
/// as { "d": asked no more, "r": command rank last asked at }. The server's session settings turn
/// it on (RatingEnabled); reaching a new command rank raises the prompt (ShowScreen) once.
/// </summary>
public class RateGameData
{
	private const string DONE = "d";
	private const string RANK = "r";

	public static bool RatingEnabled = false;

	private static bool s_showScreen = false;

	/// <summary>
	/// The prompt is waiting to be shown at the next chance.
	/// </summary>
	public static bool ShowScreen
	{
		get { return RatingEnabled && s_showScreen; }
	}

	private bool m_done;
	private int m_rank;

	public RateGameData(object blob)
	{
		Dictionary<string, object> data = blob as Dictionary<string, object>;
		if (data != null)
		{
			m_done = settings.SettingsReader.getPossibleBool(data, DONE);
			m_rank = settings.SettingsReader.getPossibleInt(data, RANK);
		}
	}

	public object save()
	{
		return new Dictionary<string, object>
		{
			{ DONE, m_done },
			{ RANK, m_rank }
		};
	}

	/// <summary>
	/// A command rank not asked at before raises the prompt, unless the player is done with it.
	/// </summary>
	public void setPlayerRank(int rank)
	{
		if (!m_done && rank > m_rank)
		{
			m_rank = rank;
			s_showScreen = true;
		}
	}

	/// <summary>
	/// Shows the prompt; any answer but "later" ends the asking. The answer and the rank asked at
	/// go to the server. onDone runs when it closes.
	/// </summary>
	public void rateGame(Action onDone)
	{
		s_showScreen = false;
		RateGameController.Create(onRatingResult, onDone);
	}

	private void onRatingResult(RateGameController.RatingResult result)
	{
		if (result != RateGameController.RatingResult.Later)
		{
			m_done = true;
		}
		world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
		rpc.User.update_from_inbox(null, utils.TimeUtils.getServerTime(), player.resources(), player.Tier.Points, player.TutorialData.save(), player.Rating);
	}
}
