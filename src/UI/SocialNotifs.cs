/*
 * Counts unseen social inbox items and shows the result on the HUD's Popup List badges. The
 * constructor parses the inbox data once with an InboxSerializer, whose events send each kind of
 * item to a counting handler; newItem skips ids the Home player has already seen. Later changes
 * arrive as signed deltas through UIDispatcher's OnUdateGlobalNotifications, which adjust the same
 * counters and redraw the badges. Both badges show defenses plus messages, and the main badge
 * reads zero while the menu is open. Call dispose to drop the dispatcher subscription.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using world;
using utils;
using settings;

namespace UI
{
    public class SocialNotifs
    {
        /// <summary>
        /// Picks the counter a global delta targets. Only Inbox, Defenses and DefensiveRewards
        /// change a specific counter, while every kind, None and Attacks included, changes the
        /// running total.
        /// </summary>
        public enum EType
        {
            None,
            Inbox,
            DefensiveRewards,
            Attacks,
            Defenses
        }

        public int Attacks
        {
            get { return m_attacks; }
        }
        public int Defenses
        {
            get { return m_defenses; }
        }
        public int Inbox
        {
            get{return m_inbox;}
        }
        public int Messages
        {
            get{return m_message;}
        }
        public int DefenseRewards
        {
            get{return m_defenseRewards;}
        }
        public object InboxData
        {
            get{return m_currentData;}
        }

        private GameObject m_root;
        private object m_currentData;

        private int m_total;

        private int m_rewards;
        private int m_logs;

        private int m_inbox;
        private int m_message;

        private int m_attacks;
        private int m_defenses;

        private int m_displayTotal;
        private int m_defenseRewards;

        private bool m_menuVisible;

        public SocialNotifs(object inboxData)
        {
            m_root = UnityUtils.getTransform(NGUIUtils.HUD, "Popup List").gameObject;

            if(inboxData != null)
            {
                // Every handler is attached before parse() runs, so events raised while parsing
                // reach the counters. Invasions and revenge replies use the two-argument handler
                // signature; the rest take one argument.
                InboxSerializer serializer = new InboxSerializer(inboxData, UserSerialization.ELocation.Home);
                serializer.OnInvasion += onInvasion;
                serializer.OnMessage += onMessage;
                serializer.OnChallenge += onInbox;
                serializer.OnShareReplay += onInbox;

                serializer.OnAssistRequest += onInbox;
                serializer.OnAssistReply += onInbox;
                serializer.OnRevengeRequest += onInbox;
                serializer.OnRevengeReply += onApplicableInbox;
                serializer.OnJoinRequest += onInbox;
                serializer.OnJoinReply += onInbox;
                serializer.OnAllianceApplication += onMessage;
                serializer.OnAllianceInvite += onMessage;
                serializer.OnAllianceKick += onMessage;
                serializer.OnAllianceMessage += onMessage;
                serializer.parse();
            }
            m_currentData = inboxData;
            updateNotifs();
            UIDispatcher.Instance.OnUdateGlobalNotifications += onUdateGlobalNotifications;

        }

        public void toggle()
        {
            m_menuVisible = !m_menuVisible;
            // An open menu hides the main badge; closing it shows the same count updateNotifs shows.
            setNotif("0 Main", m_menuVisible ? 0 : m_defenses+m_message);
        }

        /// <summary>
        /// Deletes the inbox entry whose "id" matches each given id, at most one entry per id, and
        /// skips entries without an "id" key. Counters and badges are left unchanged.
        /// </summary>
        public void remove(List<int> ids)
        {
            List<object> data = m_currentData as List<object>;

            foreach(int id in ids)
            {
                foreach(object obj in data)
                {
                    Dictionary<string, object> obj2 = obj as Dictionary<string, object>;
                    if(obj2.ContainsKey("id") && id == Convert.ToInt32(obj2["id"]))
                    {
                        // The break right after Remove is required, because continuing a foreach
                        // over a list that was just modified throws InvalidOperationException.
                        data.Remove(obj);
                        break;
                    }
                }
            }
        }

        public void dispose()
        {
            UIDispatcher.Instance.OnUdateGlobalNotifications -= onUdateGlobalNotifications;
            m_root = null;
        }

        /// <summary>
        /// A new invasion raises the defense count, which feeds both badges. MeritTemplate.parse
        /// then reports defense rewards, and onNewDefenseReward counts each one.
        /// </summary>
        private void onInvasion(object messageData , bool applicable)
        {
            if(newItem(messageData))
            {
                m_defenses++;
                m_displayTotal++;

                m_rewards++;
                m_total++;

                MeritTemplate.parse(messageData , onNewDefenseReward);
            }
        }

        private void onNewDefenseReward(MeritTemplate template)
        {
            m_defenseRewards++;
            m_rewards++;
            m_total++;
        }

        private void onMessage(object messageData)
        {
            if(newItem(messageData))
            {
                m_message++;
                m_displayTotal++;
                m_total++;
            }
        }

        private void onInbox(object messageData)
        {
            if(newItem(messageData))
            {
                m_inbox++;
                m_displayTotal++;
                m_logs++;
                m_total++;
            }
        }

        private void onApplicableInbox(object messageData , bool applicable)
        {
            if (newItem(messageData))
            {
                m_inbox++;
                m_displayTotal++;
                m_logs++;
                m_total++;
            }
        }

        /// <summary>
        /// Applies a signed delta and clamps each counter it touches at zero. With m_inbox at 2 and
        /// an Inbox delta of -5, m_inbox becomes 0, not -3. Only a Defenses delta changes the badge
        /// sum, but the badges are redrawn after every call.
        /// </summary>
        private void onUdateGlobalNotifications(EType type, int delta)
        {
            if (type == EType.Inbox)
            {
                m_logs = Mathf.Max(m_logs + delta, 0);
                m_inbox = Mathf.Max(m_inbox + delta, 0);
            }
            else if (type == EType.Defenses)
            {
                m_rewards = Mathf.Max(m_rewards + delta, 0);
                m_defenses = Mathf.Max(m_defenses + delta, 0);
            }
            else if (type == EType.DefensiveRewards)
            {
                m_rewards = Mathf.Max(m_rewards + delta, 0);
                m_defenseRewards = Mathf.Max(m_defenseRewards + delta, 0);
            }

            m_total = Mathf.Max(m_total + delta, 0);
            updateNotifs();
        }

        private void updateNotifs()
        {
            // Example: 2 unseen invasions and 3 unseen messages put 5 on the log badge, and on the
            // main badge unless the menu is open.
            setNotif("0 Main"     , m_menuVisible ? 0 : m_defenses+m_message );
            setNotif("2 Log"    , m_defenses+m_message);
        }

        /// <summary>
        /// Finds the named child under m_root and its Badge child, and logs a crash and returns if
        /// either is missing. A zero count hides the badge and leaves the old label text; any other
        /// count shows the badge and writes the number into the Label under the named child.
        /// </summary>
        private void setNotif(string name , int count)
        {
            UnityEngine.Transform root = UnityUtils.getTransform(m_root, name);
            if (root == null)
            {
                Logger.Crash("No notif in SocialNotifs");
                return;
            }

            Transform badge = UnityUtils.getTransform(root.gameObject, "Badge");
            if(badge == null)
            {
                Logger.Crash("No badge in SocialNotifs");
                return;
            }
            if (count == 0)
            {
                badge.gameObject.SetActive(false);
            }
            else
            {
                badge.gameObject.SetActive(true);
                NGUIUtils.setLabel(root.gameObject, "Label", count.ToString());
            }

        }

        /// <summary>
        /// Returns true when the Home player's transactions have not seen this id. The id is read
        /// through ToString, so a boxed number and a numeric string both parse.
        /// </summary>
        private bool newItem(object messageData)
        {
            Dictionary<string, object> m = (Dictionary<string, object>) messageData;

            int id = int.Parse(m["id"].ToString());

            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            return !player.Transactions.hasSeen(id);
        }
    }
}
