/*
 * A member's public profile: name, command rank, rating and payer flag. The defaults are
 * "UNKNOWN", 1, 1000 and false. The constructor is private, so instances come only from load, and
 * load(null) returns the defaults because init returns at once on null.
 */
using System.Collections.Generic;

namespace world.alliance
{
    public class MemberInfo
    {
        private bool m_payer = false;
        /// <summary>
        /// Player name
        /// </summary>
        private string m_name = "UNKNOWN";

        private int m_command_rank = 1;

        /// <summary>
        /// Skill rating
        /// </summary>
        private int m_rating = 1000;

        private MemberInfo()
        {
        }

        public string Name
        {
            get { return m_name; }
        }

        public int CommandRank
        {
            get { return m_command_rank; }
        }

        public int Rating
        {
            get { return m_rating; }
        }

        public bool Payer
        {
            get { return m_payer; }
        }

        protected void init(Dictionary<string, object> data)
        {
            if (data == null)
            {
                return;
            }

            if (data.ContainsKey("name"))
            {
                m_name = (string)data["name"];
            }
            if (data.ContainsKey("cr"))
            {
                // The value may be a boxed number or a numeric string, since it goes through
                // ToString.
                m_command_rank = int.Parse(data["cr"].ToString());
            }
            if (data.ContainsKey("rt"))
            {
                m_rating = int.Parse(data["rt"].ToString());
            }
            if (data.ContainsKey(MemberEntry.KEY_PAYER))
            {
                // Payer only for a non-null value above zero: "2" gives true, while "0" or null
                // gives false.
                m_payer = data[MemberEntry.KEY_PAYER] != null && int.Parse(data[MemberEntry.KEY_PAYER].ToString()) > 0;
            }
        }

        public static MemberInfo load(object data)
        {
            MemberInfo result = new MemberInfo();
            result.init((Dictionary<string, object>)data);
            return result;
        }

    }
}
