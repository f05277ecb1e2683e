/*
 * The open black market sector: its menu's button sets a flag, and the next update returns success
 * so the state moves on to the embark state given to the constructor.
 */
using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The open black market; its menu sends the smuggler out on a search (the embark state
	/// follows).
	/// </summary>
	public class SectorBlackMarket : SectorState
	{
		public const string MODEL = "Meta2/Prefabs/SectorBlackMarket3D";

		private bool m_embark;

		public SectorBlackMarket(int sectorId, string embark)
			: base(sectorId, embark, null)
		{
		}

		protected override string ModelUrl { get { return MODEL; } }

		public override State.EResult enter(object data)
		{
			// Cleared on each entry, so a press from an earlier visit cannot end this one at once.
			m_embark = false;
			return base.enter(data);
		}

		public override State.EResult update(float time)
		{
			// Continues each frame until the button is pressed.
			return m_embark ? State.EResult.ESuccess : State.EResult.EContinue;
		}

		public override void click()
		{
			SectorOptions options = createOptions(text("blackMarket_body"));
			options.SubHeader = text("blackMarket_title");
			options.ButtonLabels[0] = text("blackMarket_embark");
			options.OnButton1 = embark;
		}

		private void embark()
		{
			m_embark = true;
		}
	}
}
