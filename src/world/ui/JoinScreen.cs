using System.Collections.Generic;
using UnityEngine;
using utils;
using world.alliance;

namespace world.ui
{
	/// <summary>
	/// A list of rows on an alliance page (the recommended alliances, the friends, a search's
	/// results). init fills Controllers, one a row, and reports through onStart and onComplete;
	/// the page then hands each shown row to initChild and to its controller's init.
	/// </summary>
	public abstract class JoinScreen
	{
		public delegate void OnEvent(bool valid);

		protected BaseScreen m_owner;

		public List<Controller> Controllers = new List<Controller>();

		public JoinScreen(BaseScreen owner)
		{
			m_owner = owner;
		}

		public BaseScreen Owner
		{
			get { return m_owner; }
		}

		/// <summary>
		/// The name of the list's page object, and of the scroll view in it.
		/// </summary>
		public abstract string Name
		{
			get;
		}

		public virtual string ScrollName
		{
			get { return "Scroll View"; }
		}

		public abstract void init(OnEvent onStart, OnEvent onComplete);

		/// <summary>
		/// One row a listed alliance, the rows before disposed of.
		/// </summary>
		protected void setAlliances(AllianceDirectory alliances)
		{
			dispose();
			if (alliances == null)
			{
				return;
			}
			foreach (AllianceInfo info in alliances.Values)
			{
				Controllers.Add(new AllianceController(info, this));
			}
		}

		/// <summary>
		/// A row is shown unmarked until its controller draws into it.
		/// </summary>
		public virtual void initChild(Transform child)
		{
			AllianceUtils.setPanel(child.gameObject, false);
		}

		public void dispose()
		{
			foreach (Controller controller in Controllers)
			{
				controller.dispose();
			}
			Controllers = new List<Controller>();
		}

		/// <summary>
		/// One row of the list: init binds it to the row drawn at index, and a click on the row
		/// calls onClick.
		/// </summary>
		public abstract class Controller
		{
			protected JoinScreen m_join;

			public Controller(JoinScreen join)
			{
				m_join = join;
			}

			public virtual void init(Transform parent, int index)
			{
				NGUIUtils.setClick(parent.gameObject, onClick);
			}

			public virtual void dispose()
			{
				m_join = null;
			}

			protected abstract void onClick();
		}

		/// <summary>
		/// A row that shows an alliance. A click joins it (or applies, as the alliance asks) where
		/// the page allows joining, else shows the alliance on the alliance screen.
		/// </summary>
		private class AllianceController : Controller
		{
			AllianceInfo m_info;

			public AllianceController(AllianceInfo info, JoinScreen join) : base(join)
			{
				m_info = info;
			}

			public override void init(Transform parent, int index)
			{
				base.init(parent, index);
				AllianceUtils.setupAlliance(parent.gameObject, index, m_info);
			}

			protected override void onClick()
			{
				AllianceScreenController screen = m_join.Owner.Controller;
				if (!m_join.Owner.AllowJoin)
				{
					AllianceScreenController.ViewAllianceId = m_info.Id;
					if (screen != null)
						screen.restart();
				}
				else if (m_info.InvitationalLevel == InvitationalLevel.free_join)
				{
					UI.JoinFlowHelper.startJoin(m_info.Id, onJoined);
				}
				else
				{
					UI.JoinFlowHelper.startApply(m_info, onJoined);
				}
			}

			void onJoined(bool success)
			{
				if (success && m_join != null && m_join.Owner.Controller != null)
				{
					m_join.Owner.Controller.restart();
				}
			}
		}
	}
}
