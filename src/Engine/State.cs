/*
 * Base class for one state of a Statemachine: the machine calls enter when the state is entered,
 * update each tick and exit when it is left. When enter or update returns ESuccess or EFailure,
 * the machine moves to the state named by Success or Failure. By default every hook keeps the
 * state running.
 */
using UnityEngine;
using utils;

namespace Engine
{
	public class State
	{
		public enum EResult
		{
			ESuccess,
			EFailure,
			EContinue,
			EExit
		}

		private GameObject m_owner;
		public GameObject Owner { get{ return m_owner; } set{ m_owner = value; } }
		
		private string m_success;
		private string m_failure;

		public State(string success, string failure)
		{
			m_success = success;
			m_failure = failure;
		}		virtual public EResult enter(object data)
		{
			return EResult.EContinue;
		}		virtual public EResult update(float time)
		{
			return EResult.EContinue;
		}		virtual public void exit(Statemachine.EExitState exitState)
		{
		}
		virtual public string serialize()
		{
			return null;
		}
		virtual public void deserialize(string[] data)
		{
		}

		virtual public void click()
		{

		}

		virtual public string Success { get { return m_success; } }
		virtual public string Failure { get { return m_failure; } }
		/// <summary>
		/// The machine reads this after update and passes it to the enter of each state reached
		/// from that result. Null here means no data.
		/// </summary>
		virtual public object UpdateData { get { return null; } }
	}
}
