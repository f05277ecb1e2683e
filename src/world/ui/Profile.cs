/*
 * Shows an alliance's profile screen: header info, a scrolling member list sorted by rating and,
 * by default, a leave button. CreateScreen builds the prefab and buttons and hooks up the
 * recyclable list. initScreen fills everything from the current Alliance, and onUpdateItem binds a
 * Member wrapper to whichever row the list recycles. While the screen is active it rebuilds itself
 * when the player's alliance changes. Leaving goes through a confirmation popup and then a server
 * request behind a loading indicator, ending in a controller restart or an error popup.
 */
using System;
using System.Collections.Generic;
using UI;
using UnityEngine;
using net;
using utils;
using world.alliance;

using Vector3 = UnityEngine.Vector3;

namespace world.ui
{
    public class Profile : BaseScreen
    {
        List<Member> m_members;
        sw_UIWrapContent m_wrapContent;
        PlayerCardStateHandler m_playerCardStateHandler;
        MemberDirectory m_allianceMembers;
        protected Alliance m_alliance;

        public Profile(Transform parent, Alliance alliance, AllianceScreenController controller)
            : base(parent, controller)
        {
            m_allianceMembers = alliance.Members;
            m_alliance = alliance;
        }

        protected override GameObject CreateScreen()
        {
            GameObject screen = NGUIUtils.Create("UI/Game/Alliance Profile", 1);
            initButtons(screen);
            Transform table = screen.getTransform("Table");

            m_wrapContent = table.GetComponentInChildren<sw_UIWrapContent>();
            m_wrapContent.enabled = true;
            m_wrapContent.cullContent = false;
            m_wrapContent.OnUpdateItem += onUpdateItem;

			// The table stays hidden until initScreen has decided which rows are in use.
			table.gameObject.SetActive(false);

            return screen;
        }

        /// <summary>
        /// This is called from CreateScreen, so a subclass's Has* and Standalone overrides decide
        /// the button layout before any data is shown.
        /// </summary>
        protected virtual void initButtons(GameObject screen)
        {
            Transform t;
            t = screen.getTransform("Button Join");
            t.gameObject.SetActive(HasJoinButton);

            t = screen.getTransform("Button Invalid");
            t.gameObject.SetActive(HasInvalidButton);

            t = screen.getTransform("Button Leave");
            t.gameObject.SetActive(HasLeaveButton);

            m_playerCardStateHandler = new PlayerCardStateHandler(screen, Standalone);

			// t still points at the leave button here, because that was its last assignment, so
			// the leave button is the one relabeled.
			if (HasLeaveButton)
			{
				NGUIUtils.setLabel(t.gameObject, "Label", Localizer.lookup("ui", "alliance_profileLeave", null));
				NGUIUtils.setClick(screen, "Button Leave", onLeave);
			}
        }

        public override void initScreen()
        {
            updateAllianceInfo();

            Transform header = m_screen.getTransform("Sprite Ratings");
            addRatingIcon(header, 80);

            m_members = new List<Member>();
            // The Member wrappers are rebuilt on every call, so a refresh after an alliance change
            // replaces the old list.
            foreach (KeyValuePair<int, MemberEntry> member in m_allianceMembers)
            {
                m_members.Add(new Member(member.Key, member.Value, m_alliance.Info));
            }

            Transform table = m_screen.getTransform("Table");
            table.gameObject.SetActive(true);

            // Only as many prefab rows are shown as there are members. Extra rows are hidden and
            // get no rating icon.
            for (int i = 0; i < table.childCount; i++)
            {
                Transform child = table.GetChild(i);
                bool active = i < m_members.Count;
                child.gameObject.SetActive(active);

                if (!active)
                    continue;

                Transform ratingSprite = child.gameObject.getTransform("Sprite Ratings");
                addRatingIcon(ratingSprite, 70);
            }

            if (m_members.Count > 0)
            {
                // The list is sorted before the wrap content asks for rows, so logical index 0
                // holds the highest rating.
                m_members.Sort(sortMembers);

                // The index range runs from -(count - 1) to 0, so 5 members give -4..0. A single
                // member still gets -1 because of the Max.
                m_wrapContent.minIndex = -Mathf.Max(1, m_members.Count - 1);
                m_wrapContent.maxIndex = 0;
                m_wrapContent.PopulateChildren(table);
                UIScrollView scroll = m_screen.GetComponentInChildren<UIScrollView>();
                scroll.ResetPosition();
                scroll.currentMomentum = Vector3.zero;
                // Momentum is cleared after the position reset so that centering on the local
                // player's row is not carried away by leftover scrolling.
                AllianceUtils.centerOn(scroll, m_wrapContent, m_members.Count, selfIndex());
            }
        }

        protected virtual bool HasLeaveButton { get { return true; } }
        protected virtual bool HasJoinButton { get { return false; } }
        protected virtual bool HasInvalidButton { get { return false; } }
        protected virtual bool Standalone { get { return false; } }

        /// <summary>
        /// This gives descending order. Comparing m1 = 100 with m2 = 250 returns 250 - 100 = 150,
        /// which is greater than 0, so the member rated 250 comes first.
        /// </summary>
        int sortMembers(Member m1, Member m2)
        {
            return m2.Rating - m1.Rating;
        }

        /// <summary>
        /// Returns the local player's position in the sorted list. If the player is absent it
        /// returns 0, the same as the top row.
        /// </summary>
        int selfIndex()
        {
            int index = 0;
            foreach (Member m in m_members)
            {
                if (m.isSelf())
                    return index;

                ++index;
            }
            return 0;
        }

        /// <summary>
        /// Unsubscribes again in case the screen is disposed while still active, then releases the
        /// card handler and the base resources.
        /// </summary>
        public override void dispose()
        {
            Alliance.onAllianceChanged -= onAllianceChanged;
            m_playerCardStateHandler.dispose();
            m_playerCardStateHandler = null;
            base.dispose();
        }

        /// <summary>
        /// The alliance-change listener is attached only while the screen is active, so a hidden
        /// screen is not rebuilt.
        /// </summary>
        public override void activate(bool active)
        {
            base.activate(active);

            if (active)
            {
            	Alliance.onAllianceChanged += onAllianceChanged;
			} else {
            	Alliance.onAllianceChanged -= onAllianceChanged;
			}
        }

        /// <summary>
        /// Rebinds to the player's own alliance and rebuilds the screen. When the player alliance
        /// is null, the screen is left as it is.
        /// </summary>
        void onAllianceChanged()
        {
            if (Alliance.PlayerAlliance != null)
            {
                m_allianceMembers = Alliance.PlayerAlliance.Members;
                m_alliance = Alliance.PlayerAlliance;
                initScreen();
            }
        }

        /// <summary>
        /// Fills the header labels. The NGUI color tags grey out the "type" caption that sits in
        /// front of the localized invitation level.
        /// </summary>
        void updateAllianceInfo()
        {
            string requirement = Alliance.RatingAsString(m_alliance.Info.RatingRequirement);
            m_screen.setLabel("Label Alliance", m_alliance.Info.Name);
            m_screen.setLabel("Label Ratings", m_alliance.Info.Rating.ToString());
            m_screen.setLabel("Label Minimum Ratings", Localizer.lookup("ui", "alliance_region", Localizer.sub("value", m_alliance.Info.LocalizedRegion)));
            string type = "[B0B0B0]";
            type += Localizer.lookup("ui", "buildMenu_Type", null);
            type += "[-] ";
            type += Alliance.InviteLocale(m_alliance.Info.InvitationalLevel);
            m_screen.setLabel("Label Type", type);

            // For invite-only alliances, the label named Label Country shows no minimum-rating
            // text.
            if (m_alliance.Info.InvitationalLevel == InvitationalLevel.invite_only)
            {
                m_screen.setLabel("Label Country", string.Empty);
            }
            else
            {
                m_screen.setLabel("Label Country", Localizer.lookup("ui", "alliance_minRating", Localizer.sub("value", requirement)));
            }

            Dictionary<string, string> subs = new Dictionary<string, string>
            {
                { "value", m_alliance.Info.NumMembers.ToString() },
                { "max", m_alliance.Info.MaxNumMembers.ToString() }
            };

            m_screen.setLabel("Label Members", Localizer.lookup("ui", "alliance_numMembers", subs));

            Transform insignia = m_screen.getTransform("Sprite Insignia");
            AllianceBadge.CreateOnSprite(insignia.gameObject, m_alliance.Info.Insignia, true);
        }

        void onLeave()
        {
            // Only a Yes result from this popup goes on to the leave request. The second button
            // label is the leave text.
            Engine.PopupLayer popup = new Engine.PopupLayer(Localizer.lookup("notices", "alliance_leaveConfirm", null), Engine.PopupLayer.EType.YesNo, onLeaveQuery, null);
            popup.Header = Localizer.lookup("notices", "alliance_leaveConfirmHeader", Localizer.sub("value", m_alliance.Info.Name));
            popup.Insert = onAddInsignia;
            popup.ButtonLabels = new string[] { Localizer.lookup("ui", "cancel", null), Localizer.lookup("ui", "alliance_profileLeave", null) };
            popup.AdditionalCameras = new List<Camera> { NGUIUtils.UiCam };
            Engine.LayerManager.Current.addLayer(popup);
        }

        void onAddInsignia(Transform trans)
        {
            AllianceBadge.CreateForPopup(trans, m_alliance.Info.Insignia);
        }

        void onLeaveQuery(Engine.PopupLayer.EResult result, object data)
        {
            if (result == Engine.PopupLayer.EResult.Yes)
            {
                // The loading indicator turned on here is turned off in onLeaveComplete for both
                // success and error.
                UIDispatcher.Instance.OnLoading(true);
                Alliance.PlayerAlliance.leave(CYTATEC.instance.getUserId(), onLeaveComplete);
            }
        }

        void onLeaveComplete(AllianceResult result)
        {
            UIDispatcher.Instance.OnLoading(false);

            if (result.isOK())
            {
                // On success the only action is restarting the owning controller, and only when
                // one is set.
                if (m_controller != null)
                    m_controller.restart();
            }
            else
            {
                // The error text and header keys are both built from result.Error, giving one pair
                // of notices per error value.
                Engine.PopupLayer popup = new Engine.PopupLayer(Localizer.lookup("notices", $"alliance_error_desc_{result.Error}", null), Engine.PopupLayer.EType.Ok);
                popup.Header = Localizer.lookup("notices", $"alliance_error_header_{result.Error}", null);
                popup.Insert = onAddInsignia;
                Engine.LayerManager.Current.addLayer(popup);
            }
        }

        /// <summary>
        /// Called by the wrap content whenever a row is reused. A logical index at or past the
        /// member count leaves the row untouched.
        /// </summary>
        void onUpdateItem(Transform item, int panelIndex, int logicalIndex)
        {
            if (logicalIndex < m_members.Count)
            {
                m_members[logicalIndex].init(item, logicalIndex);
            }
        }

        /// <summary>
        /// Sets the rating 3D icon on the parent's widget. It then moves the parent's first child
        /// to the foreground layer, scales it by scale (80 for the header, 70 for rows) and sets
        /// its local z to -10.
        /// </summary>
        public static void addRatingIcon(Transform parent, float scale)
        {
            UIWidget w = parent.GetComponent<UIWidget>();
            w.Set3DResourceIcon("Resources/Prefabs/UIRating", -1);
            Transform t = parent.GetChild(0);
            t.gameObject.SetLayer(NGUIUtils.LAYER_FOREGROUND);
            t.localScale = Vector3.one * scale;
            t.localPosition = new Vector3(0, 0, -10);
        }

        /// <summary>
        /// Wraps one directory entry together with its user id and its alliance's info, both to
        /// fill a list row and to open a player card.
        /// </summary>
        private class Member
        {
            MemberEntry m_entry;
            AllianceInfo m_allianceInfo;
            Transform m_parent;
            int m_uid;

            public Member(int uid, MemberEntry entry, AllianceInfo allianceInfo)
            {
                m_entry = entry;
                m_uid = uid;
                m_allianceInfo = allianceInfo;
            }

            public int Rating { get { return m_entry.Info.Rating; } }

            public void init(Transform parent, int index)
            {
                // Row numbers are one-based, so logical index 0 shows 1.
                parent.gameObject.setLabel("Label RowNumber", (index+1).ToString());
                parent.gameObject.setLabel("Label Name", m_entry.Info.Name);
                parent.gameObject.setLabel("Label Ratings", m_entry.Info.Rating.ToString());
                parent.gameObject.setLabel("Label CR", m_entry.Info.CommandRank.ToString());
                parent.gameObject.setLabel("Label Hierarchy", m_entry.RankName);
                // The last-seen time is the server time minus the member's LastSeenTS, formatted
                // as days ago.
                var subs = new Dictionary<string, string> { { "time", TimeUtils.formatDaysAgo(TimeUtils.getServerTime() - m_entry.LastSeenTS) } };
                parent.gameObject.setLabel("Label Online", Localizer.lookup("ui", "alliancemember_lastseen", subs));

                // Online info stays enabled only when the home player belongs to this alliance and
                // the row belongs to someone else.
                bool inSameAlliance = Player.getPlayer(UserSerialization.ELocation.Home).Alliance == m_allianceInfo.Id && m_uid != CYTATEC.instance.getUserId();
                if (!inSameAlliance)
                {
                    parent.gameObject.setEnabled("Label Online", false);
                }

                AllianceUtils.setPanel(parent.gameObject, isSelf());

                // Kept so that showPlayerCard can anchor the card on this row's ratings label. A
                // recycled row is rebound on its next init.
                m_parent = parent;
                parent.gameObject.setClick(showPlayerCard, true);
            }

            void showPlayerCard()
            {
                Transform ratingLabel = m_parent.gameObject.getTransform("Label Ratings");

                var playerInfo = new PlayerInfo
                {
                    AllianceId = m_allianceInfo.Id,
                    CommandRank = m_entry.Info.CommandRank,
                    PlayerId = m_uid,
                    PlayerName = m_entry.Info.Name
                };

                var cardController = UI.PlayerCardController.Create(ratingLabel.gameObject, playerInfo, UI.PlayerCardController.AnchorPosition.Left, UI.PlayerCardController.ArrowPosition.Left);

				// The context is set only when a card controller was actually returned.
				if (cardController != null)
				{
                	cardController.CurrentContext = UI.PlayerCardController.Context.AllianceDetailScreen;
				}
            }

            public bool isSelf()
            {
                return m_uid == CYTATEC.instance.getUserId();
            }
        }
    }
}
