using UnityEngine;
using units;
using world;

namespace combat
{
	/// <summary>
	/// Makes a unit of the player's side from an enemy template (a rig's drone), under the game id
	/// given, and hands it to the callback.
	/// </summary>
	public class CreateUnit : CombatEvent
	{
		private Mech m_mech;
		private string m_template;
		private int m_id;
		private CreateObject.OnObjectCreated m_onCreated;
		private Vector3 m_position;
		private Quaternion m_rotation;
		private int m_lutIndex;

		public CreateUnit(int owner, Mech mech, string template, int id, CreateObject.OnObjectCreated onCreated, Vector3 position, Quaternion rotation, int lutIndex)
			: base(owner)
		{
			m_mech = mech;
			m_template = template;
			m_id = id;
			m_onCreated = onCreated;
			m_position = position;
			m_rotation = rotation;
			m_lutIndex = lutIndex;
		}

		public override void execute()
		{
			GameObject unit = UnitFactory.CreatePlayerUnit(m_mech, m_template, m_id, m_position, m_rotation, m_lutIndex);
			if (m_onCreated != null)
			{
				m_onCreated(unit);
			}
		}
	}
}
