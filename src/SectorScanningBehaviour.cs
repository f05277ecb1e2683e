using UnityEngine;
using metaMap;
using world;

/// <summary>
/// The scanning sweep inside a sector's model: it turns about the sector's up axis and grows
/// from nothing to full size over the sector's scan time, counted from the start time that the
/// scanning state keeps as the first field of its data ("ts,1700000000"). MetaMapManager tells
/// it its sector when the model is loaded.
/// </summary>
public class SectorScanningBehaviour : MonoBehaviour
{
	private const float DEGREES_PER_SECOND = 90f;

	public int SectorID;

	private Vector3 m_scale;

	void Awake()
	{
		m_scale = transform.localScale;
	}

	void Update()
	{
		transform.Rotate(Vector3.up, DEGREES_PER_SECOND * Time.deltaTime);
		transform.localScale = m_scale * progress();
	}

	/// <summary>
	/// How far the scan has come, 0 to 1; 1 when the sector's scan has no time or start to go by.
	/// </summary>
	private float progress()
	{
		settings.MetaMap.Sector sector = settings.MetaMap.Sectors != null ? settings.MetaMap.getSector(SectorID) : null;
		MetaData metaData = MetaData.getMetaData(UserSerialization.ELocation.Home);
		if (sector == null || sector.ScanTime <= 0 || metaData == null)
		{
			return 1f;
		}

		string state = metaData.getSectorState(SectorID);
		string[] fields = state != null ? state.Split(',') : new string[0];
		long start;
		if (fields.Length < 2 || !long.TryParse(fields[1], out start))
		{
			return 1f;
		}

		long elapsed = utils.TimeUtils.getServerTime() - start;
		return Mathf.Clamp01((float)elapsed / sector.ScanTime);
	}
}
