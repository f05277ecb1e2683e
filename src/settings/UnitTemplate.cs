using System;
using System.Collections.Generic;

namespace settings
{
	/// <summary>
	/// Fields shared by every unit that moves and fights: the player's mechs (MechTemplate, read
	/// from "playerMechs") and the enemies (EnemyTemplate, read from "enemies"). Each derived
	/// parser fills these from its own section of the config with the SettingsReader getters.
	/// </summary>
	public class UnitTemplate : SettingsReader
	{
		public string Id = null;
		public string Name = null;
		public string Template = null;
		public string DeathFX = null;
		public string DeathSFX = null;
		public int XP = 0;
		public bool NeedsLOS = false;
		public bool DevOnly = false;

		public UnitTemplate()
		{
		}
	}
}
