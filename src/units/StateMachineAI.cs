using System.Collections.Generic;
using UnityEngine;
using Engine;
using settings;

namespace units
{
	/// <summary>
	/// Structure AI that runs the state machine its object template names (built by
	/// StateMachineTemplate.createStateMachine). The machine is built in Start, from the saved state
	/// when the object was loaded, else from the init mode that onNewPlayerInit or onUpgradeInit
	/// chose, and it is stepped every frame.
	/// </summary>
	public class StateMachineAI : UnitAI
	{
		public enum EInitMode
		{
			Load,
			NewPlayer,
			Upgrade
		}

		/// <summary>
		/// Set once at startup (UnitFactory.Init) so the class is kept for AddComponent by name.
		/// </summary>
		public static bool LINK = false;

		/// <summary>
		/// Key of the machine's saved state in the object's serialized data.
		/// </summary>
		private const string STATE_KEY = "s";

		private Statemachine m_stateMachine;
		private ObjectTemplate m_template;
		private ProgressBar m_bar;
		private EInitMode m_initMode = EInitMode.Load;
		private object m_initData;
		private string m_savedState;

		public StateMachineAI()
		{
		}

		public Statemachine StateMachine
		{
			get { return m_stateMachine; }
		}

		/// <summary>
		/// By default the machine is the template's HomeStateMachine; the away side overrides this.
		/// </summary>
		protected virtual string getStateMachineName(ObjectTemplate template)
		{
			return template.HomeStateMachine;
		}

		public override void SetTemplateData(string templateName, ObjectTemplate template)
		{
			base.SetTemplateData(templateName, template);
			m_template = template;
		}

		/// <summary>
		/// Sent to home structures right after they are made; away structures get SetTemplateData.
		/// </summary>
		void SetTemplateName(string templateName)
		{
			if (m_template == null && ObjectTemplate.Templates.ContainsKey(templateName))
			{
				m_template = ObjectTemplate.Templates[templateName];
			}
		}

		/// <summary>
		/// A new structure starts in its template's placed state, with the server time as data.
		/// </summary>
		void onNewPlayerInit(string[] args)
		{
			setInitMode(EInitMode.NewPlayer, args);
		}

		/// <summary>
		/// An upgraded structure starts in the "upgrade" state, with the server time as data.
		/// </summary>
		void onUpgradeInit(string[] args)
		{
			setInitMode(EInitMode.Upgrade, args);
		}

		private void setInitMode(EInitMode mode, object data)
		{
			m_initMode = mode;
			m_initData = data;
			// The message may come after Start, so the machine is built again in the new mode.
			if (m_stateMachine != null)
			{
				disposeStateMachine();
				createStateMachine();
			}
		}

		void Serialize(Dictionary<string, object> data)
		{
			if (m_stateMachine != null)
			{
				data[STATE_KEY] = m_stateMachine.serialize();
			}
		}

		void Deserialize(Dictionary<string, object> data)
		{
			if (data.ContainsKey(STATE_KEY) && data[STATE_KEY] != null)
			{
				m_savedState = data[STATE_KEY].ToString();
				if (m_stateMachine != null)
				{
					m_stateMachine.deserialize(m_savedState);
					m_savedState = null;
				}
			}
		}

		protected override void Start()
		{
			base.Start();
			createStateMachine();
		}

		private void createStateMachine()
		{
			if (m_template == null)
			{
				Logger.Crash("StateMachineAI without object template on " + gameObject.name);
				return;
			}
			string name = getStateMachineName(m_template);
			if (name == null || !StateMachineTemplate.Templates.ContainsKey(name))
			{
				Logger.Crash("StateMachineAI no statemachine for " + m_template.Id);
				return;
			}
			if (StateMachineTemplate.Templates[name].ProgressBar && m_bar == null)
			{
				m_bar = new ProgressBar();
				m_bar.init(gameObject);
			}
			// A loaded object restores its saved state instead of entering a start state.
			bool init = m_savedState == null;
			m_stateMachine = StateMachineTemplate.createStateMachine(gameObject, m_template, m_bar, name, init, m_initMode, m_initData);
			if (!init)
			{
				m_stateMachine.deserialize(m_savedState);
				m_savedState = null;
			}
		}

		protected override void Update()
		{
			base.Update();
			if (m_stateMachine != null && m_stateMachine.CurrentState != null)
			{
				m_stateMachine.update(Time.deltaTime);
			}
		}

		void OnClick()
		{
			if (m_stateMachine != null)
			{
				m_stateMachine.click();
			}
		}

		private void disposeStateMachine()
		{
			if (m_stateMachine != null)
			{
				m_stateMachine.dispose();
				m_stateMachine = null;
			}
		}

		protected override void OnDestroy()
		{
			disposeStateMachine();
			if (m_bar != null)
			{
				m_bar.dispose();
				m_bar = null;
			}
			base.OnDestroy();
		}
	}
}
