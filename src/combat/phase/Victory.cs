using System.Collections.Generic;
using UI;
using world;

namespace combat.phase
{
	/// <summary>
	/// The last phase of a battle. The reward screen is up; when it closes, the player leaves the
	/// fight for the base, or for the map it was started from. A hidden battle, with no parade
	/// and so no weapons, leaves at once. The parading mechs' weapons go with the phase.
	/// </summary>
	public class Victory : Phase
	{
		private List<Weapon> m_weapons;
		private bool m_leaving = false;

		public Victory(List<Weapon> weapons)
		{
			m_weapons = weapons;
		}

		public override void init()
		{
			base.init();
			if (m_weapons == null)
			{
				leave();
			}
			else
			{
				UIDispatcher.Instance.OnRewardsScreenClosed += leave;
			}
		}

		public override void dispose()
		{
			UIDispatcher.Instance.OnRewardsScreenClosed -= leave;
			if (m_weapons != null)
			{
				foreach (Weapon weapon in m_weapons)
				{
					weapon.dispose();
				}
				m_weapons = null;
			}
			base.dispose();
		}

		private void leave()
		{
			if (m_leaving)
			{
				return;
			}
			m_leaving = true;
			if (CombatState.Location == 0)
			{
				LoadSceneInstance.LoadScene(LoadSceneInstance.ESceneType.World);
			}
			else
			{
				rendering.FullScreenFade.FadeOut("MetaScene2");
			}
		}
	}
}
