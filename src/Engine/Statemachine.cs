/*
 * A finite state machine that holds State objects by name and runs one current state at a time.
 * setState exits the old state and enters the new one, and update ticks the current state. Both
 * pass the returned result to handleResult, which keeps following Success or Failure names until a
 * state returns EContinue or EExit. serialize and deserialize save and restore the current state
 * name together with that state's own comma-separated data. The static EnterState flag is shared
 * by every machine and is set to EFromLoad while deserialize restores a state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Engine
{
	public class Statemachine
	{
		public enum EEnterState
		{
			EFromLoad,
			EFromState,
		}
		public static EEnterState EnterState = EEnterState.EFromState;

		public enum EExitState
		{
			EFromDispose,
			EFromState
		}

		public settings.StateMachineTemplate Template;

		Dictionary<string, State> m_states;

		GameObject m_owner;
		string m_currentState;
		string m_tag;
		long m_time;

		public Statemachine(GameObject owner, string tag)
		{
			m_owner = owner;
			m_states = new Dictionary<string, State>(32);
			m_tag = tag;
			m_time = 0;
		}

		public void addState(string name, State state)
		{
			if (m_states.ContainsKey(name))
				Logger.Crash("duplicate name " + name + " in " + m_tag);

			state.Owner = m_owner;
			m_states[name] = state;
		}

		public State.EResult init(string name)
		{
			return setState(name);
		}		public State.EResult init(string name, object data)
		{
			return setState(name, data);
		}

		public GameObject Owner { get { return m_owner; } }
		public string CurrentState { get { return m_currentState; } }
		public long Time { get { return m_time; } }

		public string serialize()
		{
			// The format is the state name, a comma, then the state's own string, for example
			// "Idle,3,5". With no current state the result is null.
			string ret = m_currentState;
			if(m_currentState != null)
			{
				ret += ",";
				ret += m_states[m_currentState].serialize();
			}
			return ret;
		}		public void deserialize(string str)
		{
			if (str != null)
			{
				EnterState = EEnterState.EFromLoad;
				// Splitting on commas turns "Idle,3,5" into the state "Idle" and stateData
				// ["3","5"]. A name alone gives null stateData, and commas inside the state's own
				// string split it too.
				string[] parts = str.Split(',');
				int numParts = parts.Length;
				string state = parts[0];

				if (!m_states.ContainsKey(state))
				{
					// If the saved name is unknown, the template's initial state is used instead
					// and still receives the saved data.
					state = Template.InitState;
				}

				string[] stateData = null;
				if (numParts > 1)
				{
					stateData = new string[numParts - 1];
					for (int i = 0; i < numParts - 1; ++i)
						stateData[i] = parts[i + 1];
				}

				// Data is loaded before init, so enter can use it while EnterState is still
				// EFromLoad.
				m_states[state].deserialize(stateData);
				init(state);
			}
			// Reset even when str is null, so later transitions read as EFromState.
			EnterState = EEnterState.EFromState;
		}

		public void updateWithResult(State.EResult result, object data)
		{
			// Lets outside code feed a result as if the current state had returned it. The data
			// goes to each state entered along the way.
			handleResult(result, data);
		}		public void dispose()
		{
			// The current state exits with EFromDispose. Afterwards m_states is null, so update
			// reports it through Logger.Crash and returns EContinue.
			if (m_currentState != null)
			{
				m_states[m_currentState].exit(EExitState.EFromDispose);
				m_currentState = null;
			}
			m_states.Clear();
			m_states = null;
			m_owner = null;
		}

		virtual public State.EResult update(float time)
		{
			if(m_states == null)
			{
				Logger.Crash("setting state " + m_currentState + " on disposed statemachine " + m_tag);
				return State.EResult.EContinue;
			}

			if(m_currentState == null || !m_states.ContainsKey(m_currentState))
			{
				Logger.Crash("no state called " + m_currentState + " in statemachine " + m_tag);
				return State.EResult.EContinue;
			}

            try
            {
                State state = m_states[m_currentState];
                if (state == null)
                {
                    Logger.Crash("null state " + m_currentState + " in statemachine " + m_tag);
                    return State.EResult.EContinue;
                }

                State.EResult ret = state.update(time);
                // UpdateData is read after update, so the state can hand data to whichever state
                // its result leads to.
                return handleResult(ret, state.UpdateData);
            }
            catch (global::System.Exception e)
            {
                Logger.Crash("exception in statemachine update tag=" + m_tag + " current=" + m_currentState + " states:" + m_states);
                Logger.Exception(e);

                // The exception is logged and reported as EContinue instead of being rethrown.
                return State.EResult.EContinue;
            }
		}

		public void click()
		{
			if (m_currentState != null)
				m_states[m_currentState].click();
		}

		public State.EResult setState(string name)
		{
			return setState(name, null);
		}		public State.EResult setState(string name, object data)
		{
			// The old state exits before the name changes. On the first call there is no old state
			// to exit.
			if(m_currentState != null)
				m_states[m_currentState].exit(EExitState.EFromState);

			setCurrentState(name);
			State.EResult ret = m_states[m_currentState].enter(data);

			// The enter result is chained as well, but with null data, so an enter that returns
			// ESuccess moves straight on.
			return handleResult(ret, null);
		}

		State.EResult handleResult(State.EResult result, object data)
		{
			// Example: A returns ESuccess and its Success is "B". A exits and B enters with data.
			// If B returns EFailure, B exits and its Failure state enters, and this repeats until
			// some state returns EContinue. On EExit the current state exits, but m_currentState
			// still names it.
			while (result != State.EResult.EContinue)
			{
				if(m_currentState != null)
					m_states[m_currentState].exit(EExitState.EFromState);

				switch (result)
				{
					case State.EResult.ESuccess: m_currentState = m_states[m_currentState].Success; break;
					case State.EResult.EFailure: m_currentState = m_states[m_currentState].Failure; break;
					case State.EResult.EExit: return State.EResult.EExit;
				}


				if (m_currentState == null || !m_states.ContainsKey(m_currentState))
				{
					Logger.Crash("state " + m_currentState + " not found in " + m_tag);
				}

				result = m_states[m_currentState].enter(data);
				// Reset after each chained enter, so only the first entry after a load sees
				// EFromLoad.
				EnterState = EEnterState.EFromState;
			}

			return result;
		}
		private void setCurrentState(string name)
		{
			if (m_states == null)
			{
				Logger.Crash("setting state " + name + " on disposed statemachine " + m_tag);
			}
			else if (name == null || !m_states.ContainsKey(name))
			{
				Logger.Crash("state " + name + " not found in " + m_tag);
			}

			// The name is stored even when the check above has logged it as missing.
			m_currentState = name;
		}
	}
}
