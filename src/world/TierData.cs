using System;
using System.Collections.Generic;

/// <summary>
/// The player's battle points and tier, kept in the player blob under "tr" (Player.PLAYER_TIER) as
/// { "p": points, "l": level }. Battle points pay for rig upgrades and unlocks.
/// </summary>
public class TierData
{
	private const string POINTS = "p";
	private const string LEVEL = "l";

	public int Points = 0;
	public int Level = 0;

	public TierData(object blob)
	{
		Dictionary<string, object> data = blob as Dictionary<string, object>;
		if (data != null)
		{
			Points = settings.SettingsReader.getPossibleInt(data, POINTS);
			Level = settings.SettingsReader.getPossibleInt(data, LEVEL);
		}
	}

	public object save()
	{
		return new Dictionary<string, object>
		{
			{ POINTS, Points },
			{ LEVEL, Level }
		};
	}
}
