using UnityEngine;
using utils;
using world.alliance;

namespace world.ui
{
	/// <summary>
	/// The alliances whose name holds the text typed in the page's "Input Search" field. A text
	/// shorter than MIN_LENGTH (blanks aside) is not sent: the list is then empty and reported
	/// invalid. "Button Search" runs the search again.
	/// </summary>
	public class Search : JoinScreen
	{
		public const int MIN_LENGTH = 3;

		private GameObject m_screen;
		private OnEvent m_onStart;
		private OnEvent m_onComplete;

		public Search(BaseScreen owner, GameObject screen) : base(owner)
		{
			m_screen = screen;
		}

		public override string Name
		{
			get { return "Alliance Search"; }
		}

		public override void init(OnEvent onStart, OnEvent onComplete)
		{
			m_onStart = onStart;
			m_onComplete = onComplete;
			NGUIUtils.setClick(m_screen, "Button Search", run);
			run();
		}

		private void run()
		{
			string text = NGUIUtils.getWidget<UIInput>(m_screen, "Input Search").value;
			text = text == null ? string.Empty : text.Trim();
			bool valid = text.Length >= MIN_LENGTH;
			m_onStart(valid);
			if (!valid)
			{
				setAlliances(null);
				m_onComplete(false);
				return;
			}
			Alliance.find(text, "en_UN", 0, false, delegate(AllianceResult result) {
				setAlliances(result.isOK() ? Alliance.LastSearchResult : null);
				m_onComplete(true);
			});
		}

		/// <summary>
		/// What the page shows when the list is empty: too short a text, or no alliance found.
		/// </summary>
		public string getNoneMessage(bool valid)
		{
			if (!valid)
			{
				return Localizer.lookup("alliances", "search_tooShort", Localizer.sub("value", MIN_LENGTH.ToString()));
			}
			return Localizer.lookup("alliances", "search_none", null);
		}
	}
}
