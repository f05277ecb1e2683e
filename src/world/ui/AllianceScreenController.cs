using System.Collections.Generic;
using UnityEngine;
using UI;
using net;
using utils;
using world.alliance;

namespace world.ui
{
	/// <summary>
	/// The alliance screen. It shows the alliance named by ViewAllianceId (set when an alliance is
	/// asked to be displayed), or the player's own when none is named: its name, tag, rating,
	/// members and description, read from the server. A player without an alliance sees the
	/// invitation to join one. Under it, the pages of that alliance (see showPages), each chosen by
	/// its tab. restart reads the alliance again after a change; the header follows the changes of
	/// the player's own alliance (a member kicked, promoted), as its page does. Closing the screen
	/// tells the dispatcher the alliance screens are hidden and calls the handler given to Create.
	/// </summary>
	public class AllianceScreenController : MonoBehaviour
	{
		public delegate void OnEvent();

		/// <summary>
		/// The id of the alliance to show; null for the player's own.
		/// </summary>
		public static string ViewAllianceId = null;

		private static bool s_opened = false;

		private OnEvent m_onClosed;
		private GameObject m_blurredBackground;
		private bool m_closed = false;
		private string m_shownId;
		private List<string> m_pageNames = new List<string>();
		private List<BaseScreen> m_pages = new List<BaseScreen>();

		/// <summary>
		/// The pages there are, each behind its tab "Tab " + name under "Tabs".
		/// </summary>
		private static readonly string[] PAGES = { "Join", "Create", "Profile", "Edit", "Invite", "Search" };

		public static bool Opened
		{
			get { return s_opened; }
		}

		public static void Create(OnEvent onClosed)
		{
			GameObject obj = NGUIUtils.Create("UI/Game/Alliance", NGUIUtils.ANCHOR_WINDOWS);
			AllianceScreenController controller = obj.AddComponent<AllianceScreenController>();
			controller.m_onClosed = onClosed;
			NGUIUtils.setTarget(obj, obj);
			s_opened = true;
		}

		private void Start()
		{
			m_blurredBackground = BlurredBackBufferDeferred.Create(null, Camera.main);
			BlurredBackBufferDeferred blur = m_blurredBackground.GetComponent<BlurredBackBufferDeferred>();
			blur.ExcludeFromBlur(gameObject);
			blur.Parent = transform;
			blur.Depth = 0;

			NGUIUtils.setClick(gameObject, "Button Close", close);
			UIDispatcher.Instance.OnLoading += onLoading;
			Alliance.onAllianceChanged += onAllianceChanged;
			onLoading(false);
			restart();
		}

		/// <summary>
		/// Reads the alliance shown and fills the screen with it.
		/// </summary>
		public void restart()
		{
			string id = ViewAllianceId;
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			if (string.IsNullOrEmpty(id))
			{
				id = player.Alliance;
			}

			if (string.IsNullOrEmpty(id))
			{
				show(null);
				return;
			}
			if (Alliance.PlayerAlliance != null && Alliance.PlayerAlliance.Info.Id == id)
			{
				show(Alliance.PlayerAlliance);
				return;
			}
			NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("ui", "loading"));
			Alliance.read(id, onRead);
		}

		private void onRead(AllianceResult result)
		{
			if (m_closed)
			{
				return;
			}
			show(result.Error == 0 ? result.Alliance : null);
		}

		private void show(Alliance alliance)
		{
			Transform info = UnityUtils.getTransform(gameObject, "Alliance Info");
			Transform none = UnityUtils.getTransform(gameObject, "No Alliance");
			info.gameObject.SetActive(alliance != null);
			none.gameObject.SetActive(alliance == null);
			showPages(alliance);
			m_shownId = alliance == null ? null : alliance.Info.Id;
			if (alliance == null)
			{
				NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("ui", "alliance_header"));
				NGUIUtils.setLabel(none.gameObject, "Label Desc", Localizer.lookup("ui", "alliance_join_desc"));
				return;
			}
			showInfo(alliance.Info);
		}

		private void showInfo(AllianceInfo data)
		{
			Transform info = UnityUtils.getTransform(gameObject, "Alliance Info");
			NGUIUtils.setLabel(gameObject, "Label Title", data.Name);
			NGUIUtils.setLabel(info.gameObject, "Label Tag", data.Tag);
			NGUIUtils.setLabel(info.gameObject, "Label Rating", Alliance.RatingAsString(data.Rating));
			NGUIUtils.setLabel(info.gameObject, "Label Members", data.NumMembers + "/" + data.MaxNumMembers);
			NGUIUtils.setLabel(info.gameObject, "Label Desc", data.Description);
			Transform insignia = UnityUtils.getTransform(info.gameObject, "Insignia");
			if (insignia != null && insignia.childCount == 0 && !string.IsNullOrEmpty(data.Insignia))
			{
				AllianceBadge.CreateOnSprite(insignia.gameObject, data.Insignia, true);
			}
		}

		private void onAllianceChanged()
		{
			if (Alliance.PlayerAlliance != null && Alliance.PlayerAlliance.Info.Id == m_shownId)
			{
				showInfo(Alliance.PlayerAlliance.Info);
			}
		}

		/// <summary>
		/// The pages under "Pages" for the alliance shown, the first one shown: for a player
		/// without an alliance, joining one, founding one and searching them; for the player's
		/// own, its members (and leaving it), its settings and inviting where the player's rank
		/// has the right, and searching; for another alliance, its members (with Join where the player
		/// may join it, as one invited to it).
		/// </summary>
		private void showPages(Alliance alliance)
		{
			disposePages();
			Transform parent = UnityUtils.getTransform(gameObject, "Pages");
			int uid = CYTATEC.instance.getUserId();
			if (alliance == null)
			{
				addPage("Join", new Join(parent, this));
				addPage("Create", new Create(parent, this));
				addPage("Search", new SearchOthers(parent, this));
			}
			else if (alliance.Info.Id != Player.getPlayer(UserSerialization.ELocation.Home).Alliance)
			{
				addPage("Profile", alliance.canPlayerJoin().isOK() ? new JoinProfile(parent, alliance, this) : new View(parent, alliance, this));
			}
			else
			{
				addPage("Profile", new Profile(parent, alliance, this));
				if (alliance.memberHasRight(uid, AllianceRight.RIGHT_MODIFY))
				{
					addPage("Edit", new Edit(parent, this));
				}
				if (alliance.memberHasRight(uid, AllianceRight.RIGHT_INVITE))
				{
					addPage("Invite", new InviteDirect(parent, this));
				}
				addPage("Search", new SearchOthers(parent, this));
			}

			Transform tabs = UnityUtils.getTransform(gameObject, "Tabs");
			foreach (string name in PAGES)
			{
				Transform tab = UnityUtils.getTransform(tabs.gameObject, "Tab " + name);
				int index = m_pageNames.IndexOf(name);
				tab.gameObject.SetActive(index >= 0);
				if (index >= 0)
				{
					BaseScreen page = m_pages[index];
					NGUIUtils.setClick(tab.gameObject, delegate { select(page); });
				}
			}
			select(m_pages[0]);
		}

		private void addPage(string name, BaseScreen page)
		{
			m_pageNames.Add(name);
			m_pages.Add(page);
		}

		private void select(BaseScreen page)
		{
			foreach (BaseScreen other in m_pages)
			{
				if (other != page)
				{
					other.activate(false);
				}
			}
			page.activate(true);
		}

		private void disposePages()
		{
			foreach (BaseScreen page in m_pages)
			{
				page.dispose();
			}
			m_pages.Clear();
			m_pageNames.Clear();
		}

		/// <summary>
		/// The pages tell the dispatcher while they wait for the server: the screen shows its
		/// "Loading" object meanwhile.
		/// </summary>
		private void onLoading(object loading)
		{
			UnityUtils.getTransform(gameObject, "Loading").gameObject.SetActive((bool)loading);
		}

		private void close()
		{
			if (m_closed)
			{
				return;
			}
			m_closed = true;
			s_opened = false;
			disposePages();
			ViewAllianceId = null;
			BlurredBackBufferDeferred.Dispose(m_blurredBackground);
			m_blurredBackground = null;
			Destroy(gameObject);
			UIDispatcher.hideAlliance();
			if (m_onClosed != null)
			{
				m_onClosed();
			}
		}

		private void OnDestroy()
		{
			UIDispatcher.Instance.OnLoading -= onLoading;
			Alliance.onAllianceChanged -= onAllianceChanged;
			if (!m_closed)
			{
				s_opened = false;
				disposePages();
			}
		}

		/// <summary>
		/// Another alliance that the player may join (Alliance.canPlayerJoin): its profile, whose
		/// Join button joins it.
		/// </summary>
		private class JoinProfile : Profile
		{
			public JoinProfile(Transform parent, Alliance alliance, AllianceScreenController controller) : base(parent, alliance, controller)
			{
			}

			protected override void initButtons(GameObject screen)
			{
				base.initButtons(screen);
				NGUIUtils.setClick(screen, "Button Join", onJoin);
			}

			public override void initScreen()
			{
				base.initScreen();
				m_screen.getTransform("Button Join").gameObject.setLabel("Label", m_alliance.getJoinString());
			}

			void onJoin()
			{
				m_alliance.join(CYTATEC.instance.getUserId(), delegate(AllianceResult result) {
					JoinFlowHelper.onJoinResult(result, delegate(bool joined) { if (joined) m_controller.restart(); });
				});
			}

			protected override bool HasLeaveButton { get { return false; } }
			protected override bool HasJoinButton { get { return true; } }
		}
	}
}
