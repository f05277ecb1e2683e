/*
 * Maps each AllianceRank to the set of right names it holds, read from a dictionary of rank name
 * to a list of strings. load never throws: any failure leaves the ranks parsed before it.
 */
using System.Collections.Generic;
using System;

namespace world.alliance
{
    public class AllianceRankRightsMapping : Dictionary<AllianceRank, HashSet<String>>
    {
        public AllianceRankRightsMapping()
        {
        }

        protected void init(Dictionary<string, object> data)
        {
            if (data == null)
            {
                return;
            }

            foreach (string rankName in data.Keys)
            {
                // Rank names must match AllianceRank, and each value must be a list of strings, or
                // the whole parse stops.
                AllianceRank rank = (AllianceRank)System.Enum.Parse(typeof(AllianceRank), rankName);
                List<object> rights = (List<object>)data[rankName];
                HashSet<string> rankRights = new HashSet<string>();
                foreach (object right in rights)
                {
                    rankRights.Add((string)right);
                }
                Add(rank, rankRights);
            }
        }

        public static AllianceRankRightsMapping load(object data)
        {
            AllianceRankRightsMapping result = new AllianceRankRightsMapping();
            // If the third rank fails to parse, the mapping keeps the first two and the error is
            // dropped.
            try
            {
                result.init((Dictionary<string, object>)data);
            }
            catch
            {
            }
            return result;
        }
    }
}
