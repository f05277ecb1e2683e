using System.Collections.Generic;
using UnityEngine;
using Engine;
using world;
using utils.XMLWP8;

namespace units
{
	/// <summary>
	/// Selects where the drones go: a single position from the owner, with one hint marker per
	/// drone that can be launched, spread in a ring around the point.
	/// </summary>
	public class DronesDragSelector : SinglePositionDragSelector
	{
		/// <summary>
		/// Ring radius of the hint markers when the template gives no AOE radius.
		/// </summary>
		private const float DEFAULT_SPREAD = 1.5f;
		private const float HINT_SIZE = 1.0f;

		private int m_maxDrones;
		private List<GameObject> m_hints;

		public DronesDragSelector(int owner, Mech mech, Vector3 anchor, SpecialAbilityTemplate template, int maxDrones)
			: base(owner, mech, anchor, template)
		{
			m_maxDrones = maxDrones;
			m_hints = new List<GameObject>(maxDrones);
			for (int i = 0; i < maxDrones; ++i)
			{
				GameObject hint = new GameObject("DroneHint" + i);
				MeshFilter filter = hint.AddComponent<MeshFilter>();
				filter.mesh = MeshUtils.CreateQuad(HINT_SIZE, HINT_SIZE);
				MeshRenderer meshRenderer = hint.AddComponent<MeshRenderer>();
				meshRenderer.material = utils.MaterialCache.getMaterial("UI/3D/Materials/DronUIHint");
				hint.SetActive(false);
				m_hints.Add(hint);
			}
		}

		public override void updateFromTouch(Vector3 screenPos, Vector3 groundPos)
		{
			base.updateFromTouch(screenPos, groundPos);
			Vector3 centre = CurrentGroundPos;
			float spread = m_template.AOERadius > 0f ? m_template.AOERadius : DEFAULT_SPREAD;
			for (int i = 0; i < m_hints.Count; ++i)
			{
				// Evenly spaced around the point: 4 drones sit at 0, 90, 180 and 270 degrees.
				float angle = i * Mathf.PI * 2f / m_maxDrones;
				Vector3 offset = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * spread;
				m_hints[i].transform.position = centre + offset + Vector3.up * 0.1f;
				m_hints[i].SetActive(true);
			}
		}

		public override void dispose()
		{
			base.dispose();
			foreach (GameObject hint in m_hints)
			{
				GameObject.Destroy(hint);
			}
			m_hints.Clear();
		}
	}
}
