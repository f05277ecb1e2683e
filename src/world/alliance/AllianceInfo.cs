/*
 * Read-only summary of an alliance, built from a deserialized dictionary by load. init needs the
 * "_id" key. Every other key is optional, and most are also skipped when null, so missing data
 * leaves defaults: 30 for the member cap, 0 for other numbers, null for strings and the zero enum
 * value for the invitational level. Most numeric fields go through ToString and int.Parse, so
 * boxed integers and numeric strings both work. Parse and cast errors are not caught here and
 * reach the caller of load.
 */
using System.Collections.Generic;
using utils;

namespace world.alliance
{
    public class AllianceInfo
    {
        private string m_id;
        private string m_tag;
        private string m_name;
        private string m_locale;
        private string m_insignia;
        private int m_num_members;
        private int m_max_num_members;
        private int m_rating;
        private string m_description;
        private int m_owner;
        private InvitationalLevel m_invitational_level;
        private int m_ratingRequirement;


        public string Id
        {
            get { return m_id; }
        }

        public string Tag
        {
            get { return m_tag; }
        }

        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Empty string when no locale was given; otherwise the locale is looked up as a key in the
        /// "regions" table.
        /// </summary>
        public string LocalizedRegion
        {
            get { return m_locale == null ? string.Empty : Localizer.lookup("regions", m_locale); }
        }

        public string Region
        {
            get { return m_locale; }
        }

        public string Insignia
        {
            get { return m_insignia; }
        }

        public int NumMembers
        {
            get { return m_num_members; }
        }

        public int MaxNumMembers
        {
            get { return m_max_num_members; }
        }

        public int Rating
        {
            get { return m_rating; }
        }

        public string Description
        {
            get { return m_description; }
        }

        public int OwnerId
        {
            get { return m_owner; }
        }

        public InvitationalLevel InvitationalLevel
        {
            get { return m_invitational_level; }
        }

        public int RatingRequirement
        {
            get { return m_ratingRequirement; }
        }

        protected void init(Dictionary<string, object> data)
        {
            // The cap of 30 is set first so it stays in place when "maxnummembers" is absent or
            // null.
            m_max_num_members = 30;

            // Required: a missing key throws KeyNotFoundException, and a non-string value throws
            // InvalidCastException.
            m_id = (string)data["_id"];

            if (data.ContainsKey("tag"))
            {
                m_tag = (string)data["tag"];
            }
            if (data.ContainsKey("name"))
            {
                m_name = (string)data["name"];
            }
            if (data.ContainsKey("description"))
            {
                m_description = (string)data["description"];
            }
            if (data.ContainsKey("owner"))
            {
                // Unlike the counters below, the owner must arrive as a string; a boxed number
                // fails the cast.
                m_owner = int.Parse((string)data["owner"]);
            }
            if (data.ContainsKey("invitational_level"))
            {
                // The text must match an InvitationalLevel name or number, with matching case;
                // anything else throws ArgumentException.
                m_invitational_level = (InvitationalLevel)System.Enum.Parse(typeof(InvitationalLevel), (string)data["invitational_level"]);
            }
            // Null values are skipped, and ToString lets this accept a boxed integer or a numeric
            // string.
            if (data.ContainsKey("nummembers") && data["nummembers"] != null)
            {
                m_num_members = int.Parse(data["nummembers"].ToString());
            }
            if (data.ContainsKey("maxnummembers") && data["maxnummembers"] != null)
            {
                m_max_num_members = int.Parse(data["maxnummembers"].ToString());
            }

            if (data.ContainsKey("insignia") && data["insignia"] != null)
            {
                m_insignia = (string)data["insignia"];
            }
            // A rating key that is present but null leaves the rating at 0.
            if (data.ContainsKey("rating"))
            {
                if (data["rating"] != null)
                {
                    m_rating = int.Parse(data["rating"].ToString());
                }
            }
            if (data.ContainsKey("locale") && data["locale"] != null)
            {
                m_locale = (string)data["locale"];
            }
            if (data.ContainsKey("ratingrequirement") && data["ratingrequirement"] != null)
            {
                m_ratingRequirement = int.Parse(data["ratingrequirement"].ToString());
            }
        }

        /// <summary>
        /// data must be a Dictionary&lt;string, object&gt;; unlike MemberDirectory.load, no
        /// exception is caught here.
        /// </summary>
        public static AllianceInfo load(object data)
        {
            AllianceInfo result = new AllianceInfo();
            result.init((Dictionary<string, object>)data);
            return result;
        }

    }
}
