/*
 * One alliance member's record: rank, notes, application token, joined and last-seen timestamps,
 * blacklist timestamps and a nested MemberInfo. load casts the data to a dictionary, and init
 * reads each field only when its key exists, leaving 0 or null otherwise. After init, Info is
 * never null; it falls back to a MemberInfo with default values. Invalid number text throws, but
 * an invalid rank falls back to member.
 */
using System.Collections.Generic;
using utils;

namespace world.alliance
{
    public class MemberEntry
    {
        /// <summary>
        /// Key names in the member dictionary; KEY_PAYER is read by MemberInfo from the nested info
        /// data.
        /// </summary>
        public const string KEY_MEMBER_INFO = "info";
        public const string KEY_RANK = "rank";
        public const string KEY_NOTES = "notes";
        public const string KEY_JOINED_TS = "time";
        public const string KEY_LAST_SEEN_TS = "lastseen";
        public const string KEY_APPLICATION_TOKEN = "token";
        public const string KEY_PAYER = "pay";

        /// <summary>
        /// Also used as dictionary keys for the timestamps of blacklist actions.
        /// </summary>
        public const string BLACKLIST_APPLY = "apply";
        public const string BLACKLIST_INVITE = "invite";
        public const string BLACKLIST_KICK = "kick";

        private string m_notes;
        private string m_applicationToken;
        private AllianceRank m_rank;
        private MemberInfo m_info;
        private uint m_joined_ts;
        private uint m_last_seen_ts;

        private uint m_blacklistApplyTS;
        private uint m_blacklistInviteTS;
        private uint m_blacklistKickTS;


        public MemberEntry()
        {
        }

        /// <summary>
        /// Sets only the join time; Info stays null because init is not run.
        /// </summary>
        public MemberEntry(uint joinedTS)
        {
            m_joined_ts = joinedTS;
        }

        public string Notes
        {
            get { return m_notes; }
        }

        public string ApplicationToken
        {
            get { return m_applicationToken; }
        }

        public AllianceRank Rank
        {
            get { return m_rank; }
            set
            {
                m_rank = value;
            }
        }

        public string RankName
        {
            // The localization key is built from the rank name: rank member looks up
            // "alliancemember_rank_member" in the "ui" table.
            get { return Localizer.lookup("ui", "alliancemember_rank_" + m_rank.ToString()); }
        }

        public MemberInfo Info
        {
            get { return m_info; }
        }

        public uint JoinedTS
        {
            get { return m_joined_ts; }
        }

        public uint LastSeenTS
        {
            get { return m_last_seen_ts; }
        }

        public uint BlacklistApplyTS
        {
            get { return m_blacklistApplyTS; }
        }

        public uint BlacklistInviteTS
        {
            get { return m_blacklistInviteTS; }
        }

        public uint BlacklistKickTS
        {
            get { return m_blacklistKickTS; }
        }

        protected void init(Dictionary<string, object> data)
        {
            if (data.ContainsKey(KEY_NOTES))
            {
                m_notes = (string)data[KEY_NOTES];
            }
            if (data.ContainsKey(KEY_JOINED_TS))
            {
                // uint.Parse throws on negative, non-numeric or too-large values, and the
                // exception passes out of load.
                m_joined_ts = uint.Parse(data[KEY_JOINED_TS].ToString());
            }
            if (data.ContainsKey(KEY_LAST_SEEN_TS))
            {
                m_last_seen_ts = uint.Parse(data[KEY_LAST_SEEN_TS].ToString());
            }

            // An unparseable rank becomes member, but a missing rank key leaves the enum's zero
            // value.
            if (data.ContainsKey(KEY_RANK))
            {
                try
                {
                    m_rank = (AllianceRank)System.Enum.Parse(typeof(AllianceRank), (string)data[KEY_RANK]);
                }
                catch
                {
                    m_rank = AllianceRank.member;
                }
            }
            if (data.ContainsKey(KEY_MEMBER_INFO))
            {
                m_info = MemberInfo.load(data[KEY_MEMBER_INFO]);
            }
            if (data.ContainsKey(KEY_APPLICATION_TOKEN))
            {
                m_applicationToken = (string)data[KEY_APPLICATION_TOKEN];
            }

            if (data.ContainsKey(BLACKLIST_APPLY))
            {
                m_blacklistApplyTS = uint.Parse(data[BLACKLIST_APPLY].ToString());
            }
            if (data.ContainsKey(BLACKLIST_INVITE))
            {
                m_blacklistInviteTS = uint.Parse(data[BLACKLIST_INVITE].ToString());
            }
            if (data.ContainsKey(BLACKLIST_KICK))
            {
                m_blacklistKickTS = uint.Parse(data[BLACKLIST_KICK].ToString());
            }

            // Guarantees Info is non-null; MemberInfo.load(null) returns the defaults.
            if (m_info == null)
            {
                m_info = MemberInfo.load(null);
            }
        }

        /// <summary>
        /// A non-dictionary argument throws InvalidCastException; MemberDirectory.load catches it.
        /// </summary>
        public static MemberEntry load(object data)
        {
            MemberEntry result = new MemberEntry();
            result.init((Dictionary<string, object>)data);
            return result;
        }
    }
}
