/*
 * Shows a marker object halfway between two map sectors while one threatens the other, and removes
 * it when the threat ends. Dispatcher events drive it: a start creates a ThreatInfo keyed by
 * target and threat IDs, and an end only queues that entry. Update then destroys the queued
 * entries and drops their keys, once per frame. Zoom events fade in or out every active entry that
 * is not queued.
 */
using UnityEngine;
using System.Collections.Generic;

public class MetaMapAdjacentThreatManager : MonoBehaviour
{
	/// <summary>
	/// Each instance owns one instantiated marker object; Dispose destroys it and sets both IDs to
	/// int.MinValue.
	/// </summary>
	struct ThreatInfo
	{
		public int ThreatID;
		public int TargetID;
		public GameObject GameObject;
		FadeBehaviour m_fadeBehaviour;

		public ThreatInfo(int targetID, int threatID)
		{
			ThreatID = threatID;
			TargetID = targetID;
			GameObject = (GameObject)Object.Instantiate(utils.TemplateCache.getTemplate("Meta2/Prefabs/AdjacentThreatTemplate"));
			GameObject.name = "Threat "+MetaMapAdjacentThreatManager.GetKey(targetID, threatID);
			m_fadeBehaviour = GameObject.GetComponentInChildren<FadeBehaviour>();			

			GameObject threatSector = MetaMapManager.Instance.sectorObject(threatID);
			GameObject targetSector = MetaMapManager.Instance.sectorObject(targetID);

			// The midpoint of the two sector positions is scaled to unit length, e.g. (1,0,0) and
			// (0,1,0) give (0.5,0.5,0) and then about (0.707,0.707,0).
			Vector3 position = Vector3.Normalize(Vector3.Lerp(targetSector.transform.position, threatSector.transform.position, 0.5f));
			// Forward points from the target sector to the threat sector, and the up hint runs
			// along the marker's own position, since doubling it keeps its direction.
			Quaternion rotation = Quaternion.LookRotation(threatSector.transform.position - targetSector.transform.position, position*2.0f);
			GameObject.transform.position = position;
			GameObject.transform.rotation = rotation;
			GameObject.transform.localScale = Vector3.one;

			// The first fade matches the current zoom: at or below the sector detail threshold the
			// marker fades in, otherwise out; with no camera neither is called.
			if(metaMap.MetaCamera.Instance != null)
			{
				if(metaMap.MetaCamera.Instance.CurrentZoom <= metaMap.MetaCamera.SECTOR_DETAIL_THRESHOLD)
				   FadeIn();
				else
					FadeOut();
			}
		}

		public void FadeOut()
		{
			m_fadeBehaviour.FadeOut();
		}

		public void FadeIn()
		{
			m_fadeBehaviour.FadeIn();
		}

		public void Dispose()
		{
			Object.Destroy(GameObject);
			ThreatID = int.MinValue;
			TargetID = int.MinValue;
		}
	}

	Dictionary<string, ThreatInfo> m_activeThreats;
	List<ThreatInfo> m_expiredThreats;

	void Awake()
	{
		m_activeThreats = new Dictionary<string, ThreatInfo>();
		m_expiredThreats = new List<ThreatInfo>();
		metaMap.MetaMapDispatcher.Instance.OnAdjacentThreatStart += onThreatStart;
		metaMap.MetaMapDispatcher.Instance.OnAdjacentThreatEnd += onThreatEnd;
		metaMap.MetaMapDispatcher.Instance.OnZoneToSector += ShowThreats;
		metaMap.MetaMapDispatcher.Instance.OnSectorToZone += HideThreats;
	}

	void HideThreats()
	{
		foreach(ThreatInfo threat in m_activeThreats.Values)
		{
			// Entries already queued for removal this frame are left as they are.
			if(!m_expiredThreats.Contains(threat))
				threat.FadeOut();
		}
	}

	void ShowThreats()
	{
		foreach(ThreatInfo threat in m_activeThreats.Values)
		{
			if(!m_expiredThreats.Contains(threat))
				threat.FadeIn();
		}
	}

	void Update()
	{
		// Disposal and key removal happen only here, after the end handler has merely queued
		// entries.
		foreach(ThreatInfo threat in m_expiredThreats)
		{
			string key = GetKey(threat.TargetID, threat.ThreatID);
			threat.Dispose();
			m_activeThreats.Remove(key);
		}
		m_expiredThreats.Clear();
	}

	void OnDestroy()
	{
		// Handlers are detached only while the dispatcher still exists.
		if(metaMap.MetaMapDispatcher.Instance != null)
		{
			metaMap.MetaMapDispatcher.Instance.OnAdjacentThreatStart -= onThreatStart;
			metaMap.MetaMapDispatcher.Instance.OnAdjacentThreatEnd -= onThreatEnd;
			metaMap.MetaMapDispatcher.Instance.OnZoneToSector -= ShowThreats;
			metaMap.MetaMapDispatcher.Instance.OnSectorToZone -= HideThreats;
		}
	}

	void onThreatStart(int targetID, int threatID)
	{
		string key = GetKey(targetID, threatID);
		// A start for a key that is still present creates nothing new; it only drops any removal
		// queued for it this frame, so the existing marker stays.
		if(!m_activeThreats.ContainsKey(key))
			m_activeThreats.Add(key, new ThreatInfo(targetID, threatID));
		else
			m_expiredThreats.RemoveAll(t => t.TargetID == targetID && t.ThreatID == threatID);
	}

	void onThreatEnd(int targetID, int threatID)
	{
		string key = GetKey(targetID, threatID);
		if(m_activeThreats.ContainsKey(key))
			m_expiredThreats.Add(m_activeThreats[key]);
	}

	/// <summary>
	/// Order matters: target 12 and threat 7 give "12&lt;-7", a different key from "7&lt;-12".
	/// </summary>
	static string GetKey(int targetID, int threatID)
	{
		return (targetID)+"<-"+(threatID);
	}
}
