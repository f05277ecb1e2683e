using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// A sector of a zone that is not open yet, shown as a preview.
	/// </summary>
	public class SectorPreview : SectorState
	{
		public SectorPreview(int sectorId)
			: base(sectorId, null, null)
		{
		}

		protected override Color getOutlineColor()
		{
			return LOCKED_OUTLINE;
		}

		public override void click()
		{
			createOptions(text("sectorPreview_body"));
		}
	}
}
