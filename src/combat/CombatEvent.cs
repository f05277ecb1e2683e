using UnityEngine;
using Engine;
using units.states;

namespace combat
{
	/// <summary>
	/// An event about one unit, named by its id. On its own it hands its data to the unit's states
	/// (StateDispatcher.OnStateEvent), as a weapon tells its owner that a shell has landed; the
	/// events that derive from it do something else to the unit.
	/// </summary>
	public class CombatEvent : Event
	{
		protected int m_owner;
		private string m_data;

		public CombatEvent(int owner, string data)
		{
			m_owner = owner;
			m_data = data;
		}

		protected CombatEvent(int owner) : this(owner, null)
		{
		}

		public int Owner
		{
			get { return m_owner; }
		}

		public override void execute()
		{
			if (m_data != null && StateDispatcher.instance.OnStateEvent != null)
			{
				StateDispatcher.instance.OnStateEvent(m_owner, m_data);
			}
		}

		/// <summary>
		/// The live object of that id, or null once it is gone.
		/// </summary>
		protected static GameObject getObject(int id)
		{
			ObjectManager.Entry entry = ObjectManager.instance.getEntry(id);
			if (entry == null || entry.obj == null)
			{
				return null;
			}
			return entry.obj;
		}
	}
}
