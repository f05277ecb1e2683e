using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// A sector whose holder is unknown; its menu starts the scan (rpc.Meta.scan), and the scanning
	/// state follows once the server took it.
	/// </summary>
	public class SectorUnscanned : SectorState
	{
		private const string MODEL = "Meta2/Prefabs/SectorUnscanned3D";

		public SectorUnscanned(int sectorId, string scanning)
			: base(sectorId, scanning, null)
		{
		}

		protected override string ModelUrl { get { return MODEL; } }

		public override void click()
		{
			SectorOptions options = createOptions(text("sectorUnscanned_body"));
			options.ButtonLabels[0] = text("sectorUnscanned_scan");
			options.OnButton1 = request;
		}

		protected override void request()
		{
			long time = now();
			send(rpc.Meta.scan(m_sectorId, next(Success, time, sector().ScanTime, -1), -1, time, false));
		}
	}
}
