using UnityEngine;
using utils;

namespace combat
{
	/// <summary>
	/// The idle layer of the tutorial's ability step. TutorialDeploy moved the abilities grid out of
	/// view and kept its height in GridHeight; this layer puts it back, so the ability can be used.
	/// While it stands, the aiming layer shows every potential target as in range, save the one
	/// whose truncated x is HIDE_HIGHLIGHT (none unless a step sets it).
	/// </summary>
	public class TutorialAbilityIdle : Idle
	{
		public static float GridHeight = 0f;
		public static bool HIDE_HIGHLIGHT_ACTIVE = false;
		public static int HIDE_HIGHLIGHT = int.MinValue;

		public TutorialAbilityIdle()
		{
		}

		public override void init()
		{
			base.init();
			Transform grid = UnityUtils.getTransform(CombatUI.Instance.Abilities, "UI Grid");
			Vector3 pos = grid.localPosition;
			pos.y = GridHeight;
			grid.localPosition = pos;
			HIDE_HIGHLIGHT_ACTIVE = true;
		}

		public override void deinit()
		{
			HIDE_HIGHLIGHT_ACTIVE = false;
			base.deinit();
		}
	}
}
