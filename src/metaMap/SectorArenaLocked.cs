/*
 * Sector state for a locked arena. It shows the arena model with the locked outline and the
 * cooldown material. A click opens the options menu with an unlock button. The button only sets
 * m_unlock, and the next update then returns success instead of continue.
 */
using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// A locked arena; its menu offers to unlock it, which moves on to the pending unlock.
	/// </summary>
	public class SectorArenaLocked : SectorState
	{
		private bool m_unlock;

		public SectorArenaLocked(int sectorId, string pendingUnlock)
			: base(sectorId, pendingUnlock, null)
		{
		}

		protected override string ModelUrl { get { return SectorArena.arenaModel(m_sectorId); } }

		protected override Color getOutlineColor()
		{
			return LOCKED_OUTLINE;
		}

		protected override void onModelLoaded(GameObject model)
		{
			setCooldownMaterial(model);
		}

		public override State.EResult enter(object data)
		{
			// Reset on every entry, so an unlock chosen during an earlier visit does not end the
			// state at once.
			m_unlock = false;
			return base.enter(data);
		}

		public override State.EResult update(float time)
		{
			return m_unlock ? State.EResult.ESuccess : State.EResult.EContinue;
		}

		public override void click()
		{
			SectorOptions options = createOptions(text("sectorArena_locked"));
			options.ButtonLabels[0] = text("sectorArena_unlock");
			options.OnButton1 = unlock;
		}

		private void unlock()
		{
			m_unlock = true;
		}
	}
}
