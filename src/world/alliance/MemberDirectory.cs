/*
 * Alliance members keyed by numeric id, parsed from a dictionary whose keys are id strings.
 */
using System.Collections.Generic;

namespace world.alliance
{
    public class MemberDirectory : Dictionary<int, MemberEntry>
    {

        public MemberDirectory()
        {
        }

        public string memberName(int id)
        {
            // An unknown id throws KeyNotFoundException.
            return ((MemberEntry)this[id]).Info.Name;
        }

        protected void init(Dictionary<string, object> data)
        {
            if (data == null)
            {
                return;
            }

            foreach (string id in data.Keys)
            {
                Add(int.Parse(id), MemberEntry.load(data[id]));
            }
        }

        public static MemberDirectory load(object data)
        {
            MemberDirectory result = new MemberDirectory();
            // A failing id or entry ends the parse silently, keeping the members added before it.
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
