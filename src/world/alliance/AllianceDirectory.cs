/*
 * Turns a server search response into a map from string keys to AllianceInfo. Any parse error is
 * swallowed, so the result can be empty or only partly filled.
 */
using System.Collections.Generic;


namespace world.alliance
{
    public class AllianceDirectory : Dictionary<string, AllianceInfo>
    {
        public AllianceDirectory()
        {
        }

        protected void init(Dictionary<string, object> data)
        {
            if (data == null)
            {
                return;
            }

            foreach (string key in data.Keys)
            {
                this.Add(key.ToString(), AllianceInfo.load(data[key]));
            }
        }

        public static AllianceDirectory load(object data)
        {
            AllianceDirectory info = new AllianceDirectory();

            // Entries added before an exception stay in the directory.
            try
            {
                info.init((Dictionary<string, object>)data);
            }
            catch
            {

            }
            
            return info;
        }
    }
}
