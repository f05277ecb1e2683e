using System.Collections.Generic;
using UnityEngine;
using Engine;
using combat;
using units;
using world;

namespace utils.XMLWP8
{
	/// <summary>
	/// Selects one ground position: the targets are the owner's position (index 0) and the
	/// touched point (index 1), kept within the ability's range. A line is drawn from the owner
	/// to the point until a subclass turns it off. In toggle mode a single touch completes the
	/// selection.
	/// </summary>
	public class SinglePositionDragSelector : DragSelector
	{
		/// <summary>
		/// The point must lie further than this from the owner to dispatch.
		/// </summary>
		private const float MIN_DISTANCE = 1.0f;
		private const float LINE_WIDTH = 0.25f;
		private const float LINE_HEIGHT = 0.1f;

		private Vector3 m_currentGroundPos;
		private bool m_hasPosition;
		private GameObject m_lineObject;
		private MeshFilter m_lineMeshFilter;

		public SinglePositionDragSelector(int owner, Mech mech, Vector3 anchor, SpecialAbilityTemplate template)
			: base(owner, mech, anchor, template)
		{
			ObjectManager.Store store = ObjectManager.instance.getStore(owner);
			Vector3 start = store != null ? store.position : anchor;
			// Neither target has an object, so both ids are int.MinValue and no marker is made.
			m_targets.Add(newTarget(start));
			m_targets.Add(newTarget(start));
			m_currentGroundPos = start;

			// The line is a flat quad strip rebuilt on every move.
			m_lineObject = new GameObject("SinglePositionLine");
			m_lineMeshFilter = m_lineObject.AddComponent<MeshFilter>();
			m_lineMeshFilter.mesh = new Mesh();
			m_lineMeshFilter.mesh.MarkDynamic();
			MeshRenderer lineRenderer = m_lineObject.AddComponent<MeshRenderer>();
			lineRenderer.material = utils.MaterialCache.getMaterial("UI/3D/Materials/GenericHint");
			m_lineObject.SetActive(false);
		}

		private static AbilityTarget newTarget(Vector3 position)
		{
			AbilityTarget target = new AbilityTarget();
			target.objId = int.MinValue;
			target.position = position;
			return target;
		}

		/// <summary>
		/// The validated point of the last touch.
		/// </summary>
		public Vector3 CurrentGroundPos
		{
			get { return m_currentGroundPos; }
		}

		public void DisableLineRenderer()
		{
			if (m_lineObject != null)
			{
				GameObject.Destroy(m_lineObject);
				m_lineObject = null;
				m_lineMeshFilter = null;
			}
		}

		public override void updateFromTouch(Vector3 screenPos, Vector3 groundPos)
		{
			base.updateFromTouch(screenPos, groundPos);
			ObjectManager.Store store = ObjectManager.instance.getStore(m_owner);
			if (store == null)
			{
				return;
			}
			m_targets[0].position = store.position;
			m_currentGroundPos = validateGroundPos(store.position, groundPos);
			m_targets[1].position = m_currentGroundPos;
			m_hasPosition = true;

			if (m_lineObject != null)
			{
				m_lineObject.SetActive(true);
				updateLine(store.position, m_currentGroundPos);
			}
		}

		public override void updateFromTime(float time)
		{
			base.updateFromTime(time);
			ObjectManager.Store store = ObjectManager.instance.getStore(m_owner);
			if (store != null)
			{
				// The start follows the owner while it moves.
				m_targets[0].position = store.position;
				if (m_lineObject != null && m_hasPosition)
				{
					updateLine(store.position, m_currentGroundPos);
				}
			}
			// In toggle mode one touch gives the position; in drag mode the release dispatches.
			if (PlayerAI.TOGGLE_ABILITIES && m_hasPosition)
			{
				m_complete = true;
			}
		}

		/// <summary>
		/// Rebuilds the line as a quad of LINE_WIDTH from one point to the other, just above the
		/// ground.
		/// </summary>
		private void updateLine(Vector3 from, Vector3 to)
		{
			Vector3 dir = to - from;
			dir.y = 0;
			Vector3 side = Vector3.Cross(Vector3.up, dir.normalized) * (LINE_WIDTH * 0.5f);
			Vector3 up = Vector3.up * LINE_HEIGHT;
			Mesh mesh = m_lineMeshFilter.mesh;
			mesh.Clear();
			mesh.vertices = new Vector3[] { from - side + up, from + side + up, to + side + up, to - side + up };
			mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
			mesh.SetTriangles(new int[] { 0, 1, 2, 0, 2, 3 }, 0);
		}

		/// <summary>
		/// Keeps the point within the ability's range of the source, on the line towards it.
		/// </summary>
		protected virtual Vector3 validateGroundPos(Vector3 source, Vector3 dest)
		{
			Vector3 delta = dest - source;
			delta.y = 0;
			float range = AbilityRangePlusRadius;
			if (delta.magnitude > range)
			{
				delta = delta.normalized * range;
				dest = source + delta;
			}
			return dest;
		}

		public override bool validForDispatch()
		{
			return m_hasPosition && Vector3.Distance(m_targets[0].position, m_targets[1].position) > MIN_DISTANCE;
		}

		/// <summary>
		/// A position selector highlights nothing by default.
		/// </summary>
		protected override List<GameObject> objectsForHightlight()
		{
			return new List<GameObject>();
		}

		public override void dispose()
		{
			base.dispose();
			DisableLineRenderer();
		}
	}
}
