using System.Collections.Generic;

namespace metaMap
{
    /// <summary>
    /// An enemy player that holds or threatens sectors of the meta map, as the server reports it
    /// in the meta data: {"n": name}.
    /// </summary>
    public class MetaMapPlayer
    {
        public int Id;
        public string Name;

        public MetaMapPlayer(int id, Dictionary<string, object> data)
        {
            Id = id;
            Name = data.ContainsKey("n") ? data["n"].ToString() : string.Empty;
        }

        public Dictionary<string, object> save()
        {
            return new Dictionary<string, object> { { "n", Name } };
        }
    }
}
