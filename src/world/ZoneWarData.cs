using System;
using System.Collections.Generic;

/// <summary>
/// The zone war logs the player has already seen, kept in the player blob under "zw"
/// (Player.PLAYER_ZONE_WAR) as a list of log ids.
/// </summary>
public class ZoneWarData
{
	private List<object> m_done = new List<object>();

	public ZoneWarData(object blob)
	{
		if (blob is List<object>)
		{
			m_done = (List<object>)blob;
		}
	}

	public object save()
	{
		return m_done;
	}

	public bool isDone(object id)
	{
		string key = id.ToString();
		return m_done.Exists(o => o.ToString() == key);
	}

	public void done(object id)
	{
		if (!isDone(id))
		{
			m_done.Add(id.ToString());
		}
	}
}
