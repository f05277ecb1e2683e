/*
 * Holds a chat roster keyed by jid and merges incremental updates into it. UpdateBuddies applies
 * each incoming entry by its Action: it merges fields into an existing entry, removes the entry,
 * or stores it as new. It then returns the jids of roster entries that still lack a name and were
 * not asked for a vCard in the last 60 seconds. CheckComplete stamps LastVCardReq as it picks a
 * jid, which throttles repeat requests.
 */
using System;
using System.Collections.Generic;

namespace daltezo {
namespace chat {

    public class BuddyEntry {
        public string Name = null;
        public string Jid = null;
        public HashSet<string> Groups = new HashSet<string>();
        public EBuddyAction Action = EBuddyAction.Invalid;
        public EBuddyOnline Online = EBuddyOnline.Invalid;
        public int UnreadCount = 0;
        public EBuddyState State =  EBuddyState.Transient;
        public DateTime LastVCardReq = DateTime.MinValue;

        public bool Available { get { return Online == EBuddyOnline.Online; } }
        /// <summary>
        /// Blocking is expressed as membership in a group literally named "blocked".
        /// </summary>
        public bool Blocked { get { return Groups.Contains("blocked"); } }
    }

    public class BuddyList : System.Collections.Generic.IEnumerable<BuddyEntry>
    {
        private Dictionary<string, BuddyEntry> roster = new Dictionary<string,BuddyEntry>();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void CheckComplete(List<string> _vcardReq, BuddyEntry _buddy)
        {
            if(_buddy.Name == null)
            {
                // LastVCardReq starts at DateTime.MinValue, so the first check always passes.
                // After a request at 12:00:00, the next one is possible only after 12:01:00.
                if(_buddy.LastVCardReq < DateTime.Now.AddSeconds(-60))
                {
                    _buddy.LastVCardReq = DateTime.Now;
                    _vcardReq.Add(_buddy.Jid);
                }
            }
        }

        public List<string> UpdateBuddies(List<BuddyEntry> newItems)
        {
            List<string> vcardReq = new List<string>();
            foreach(var buddy in newItems)
            {
                BuddyEntry oldBuddy = null;
                roster.TryGetValue(buddy.Jid, out oldBuddy);

                // Only non-null names and groups and non-sentinel Online/State values override the
                // stored ones. UnreadCount and LastVCardReq are kept. An Add for a known jid falls
                // to the else branch and replaces the whole entry.
                if(oldBuddy != null && (buddy.Action == EBuddyAction.Invalid || buddy.Action == EBuddyAction.Update))
                {
                    oldBuddy.Name = buddy.Name ?? oldBuddy.Name;
                    oldBuddy.Groups = buddy.Groups ?? oldBuddy.Groups;
                    oldBuddy.Online = (buddy.Online != EBuddyOnline.Invalid ? buddy.Online : oldBuddy.Online);
                    oldBuddy.State = (buddy.State != EBuddyState.Transient ? buddy.State : oldBuddy.State);
                }
                else
                {
                    if(buddy.Action == EBuddyAction.Remove)
                    {
                        // Removing an unknown jid does nothing.
                        roster.Remove(buddy.Jid);
                    }
                    else
                    {
                        // The caller's object itself becomes the roster entry, normalized to Add
                        // with Invalid online turned into Offline. An Update for an unknown jid
                        // also lands here.
                        buddy.Action = EBuddyAction.Add;
                        buddy.Online = (buddy.Online == EBuddyOnline.Invalid ? EBuddyOnline.Offline : buddy.Online);
                        roster[buddy.Jid] = buddy;
                    }
                }
            }

            // Scans the whole roster, not only the entries just updated.
            foreach(var buddy in roster.Values)
            {
                CheckComplete(vcardReq, buddy);
            }

            return vcardReq;
        }

        public IEnumerator<BuddyEntry> GetEnumerator()
        {
            return roster.Values.GetEnumerator();
        }

        public int Count {
            get { return roster.Count; }
        }

        public BuddyEntry GetBuddy(string _jid)
        {
            BuddyEntry ret = null;
            // Returns null when the jid is not in the roster.
            roster.TryGetValue(_jid, out ret);
            return ret;
        }

        public void AddBuddy(BuddyEntry _entry)
        {
            roster[_entry.Jid] = _entry;
        }

        public void RemoveBuddy(BuddyEntry _entry)
        {
            roster.Remove(_entry.Jid);
        }

    }
}
}
