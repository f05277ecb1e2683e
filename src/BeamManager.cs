using System.Collections.Generic;

/// <summary>
/// The links of the beam network: which object's beam is held on which (a source on a
/// reflector, a reflector on the next), each with the range the beam carries. It lives from
/// Init to Dispose.
/// </summary>
public class BeamManager
{
	public static BeamManager Instance;

	private Dictionary<int, Dictionary<int, float>> m_links = new Dictionary<int, Dictionary<int, float>>();

	public static void Init()
	{
		Instance = new BeamManager();
	}

	public static void Dispose()
	{
		Instance = null;
	}

	/// <summary>
	/// The longest range of the beams held on that object; 0 when none is.
	/// </summary>
	public static float getRange(int id)
	{
		float range = 0f;
		if (Instance != null)
		{
			foreach (Dictionary<int, float> targets in Instance.m_links.Values)
			{
				float r;
				if (targets.TryGetValue(id, out r) && r > range)
				{
					range = r;
				}
			}
		}
		return range;
	}

	public void addLink(int source, int target, float range)
	{
		Dictionary<int, float> targets;
		if (!m_links.TryGetValue(source, out targets))
		{
			targets = new Dictionary<int, float>();
			m_links[source] = targets;
		}
		targets[target] = range;
	}

	public void removeLink(int source, int target)
	{
		Dictionary<int, float> targets;
		if (m_links.TryGetValue(source, out targets))
		{
			targets.Remove(target);
			if (targets.Count == 0)
			{
				m_links.Remove(source);
			}
		}
	}

	public bool linkExists(int source, int target)
	{
		Dictionary<int, float> targets;
		return m_links.TryGetValue(source, out targets) && targets.ContainsKey(target);
	}
}
