/*
 * Keeps a list of blocked buddy jids, each with a server-time timestamp, and stores it as JSON in
 * PlayerPrefs. The list is checked against the chat buddy roster. CheckBlockedBuddies unmutes a
 * buddy and drops its entry in two cases: the buddy is in the "blocked" group and its stamp is
 * older than TIME_TO_UNBLOCK, or the buddy is no longer in that group but still has an entry. A
 * blocked buddy without an entry is stamped on the first check that sees it, so the wait counts
 * from then. Add and Remove each rewrite the whole stored value.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using daltezo.chat;
using utils;

namespace ChatSystem {

  public class BlockedBuddiesManager
  {
    const string LIST_KEY = "blockedbuddies";
    /// <summary>
    /// This value is compared directly with differences between TimeUtils.getServerTime values in
    /// CanUnblockEntry.
    /// </summary>
    const long TIME_TO_UNBLOCK = 86400;

    List<BlockedEntry> blocked;

    public BlockedBuddiesManager()
    {
      // When nothing is stored yet, this falls back to a serialized empty list, so the first run
      // starts with an empty list.
      string data = PlayerPrefs.GetString(LIST_KEY, JsonConvert.SerializeObject(new List<BlockedEntry>()));
      blocked = JsonConvert.DeserializeObject<List<BlockedEntry>>(data);
    }

    public void CheckBlockedBuddies()
    {
      BuddyManager manager = ChatController.Instance.GetBuddyManager();
      if (manager == null)
        return;
      
      BuddyList buddies = manager.GetBuddyList();
      // Matches are collected here and handled after the roster enumeration finishes.
      List<BuddyEntry> removeBuddies = new List<BuddyEntry>();

      foreach (BuddyEntry buddy in buddies)
      {
        if (buddy.Blocked)
        {
          // When the buddy has no entry yet, CanUnblockEntry adds and saves one as a side effect.
          if (CanUnblockEntry(buddy))
            removeBuddies.Add(buddy);
          continue;
        }

        if (HasEntry(buddy.Jid))
        {
          removeBuddies.Add(buddy);
        }
      }

      foreach (BuddyEntry buddy in removeBuddies)
      {
        ChatController.Instance.UnmuteChatParticipant(buddy.Jid, buddy.Name);
        Remove(buddy.Jid);
      }
    }

    public long Add(BuddyEntry buddy)
    {
      long ts = TimeUtils.getServerTime();
      blocked.Add(new BlockedEntry { Jid = buddy.Jid, Timestamp = ts });

      Save();

      return ts;
    }

    public bool HasEntry(string jid)
    {
      foreach (BlockedEntry entry in blocked)
      {
        if (entry.Jid.Equals(jid))
          return true;
      }

      return false;
    }

    bool CanUnblockEntry(BuddyEntry entry)
    {
      long blocked = GetBlockedTimestamp(entry);
      long now = TimeUtils.getServerTime();
      // The comparison is strict. For a stamp of 1000, now = 87400 gives false and now = 87401
      // gives true.
      return blocked + TIME_TO_UNBLOCK < now;
    }

    public void Remove(string jid)
    {
      // Matches are gathered before removal so the list is not changed while it is enumerated.
      // Every duplicate entry for the jid is removed.
      List<BlockedEntry> removeEntries = new List<BlockedEntry>();
      foreach (BlockedEntry entry in blocked)
      {
        if (entry.Jid.Equals(jid))
          removeEntries.Add(entry);
      }

      foreach (BlockedEntry entry in removeEntries)
      {
        blocked.Remove(entry);
      }

      Save();
    }

    long GetBlockedTimestamp(BuddyEntry buddy)
    {
      foreach (BlockedEntry entry in blocked)
      {
        if (buddy.Jid.Equals(entry.Jid))
          return entry.Timestamp;
      }

      // A buddy with no entry is stamped with the current time. Its check therefore returns false
      // until a day has passed.
      return Add(buddy);
    }

    void Save()
    {
      PlayerPrefs.SetString(LIST_KEY, JsonConvert.SerializeObject(blocked));
    }
  }

  class BlockedEntry
  {
    [JsonProperty("jid")]
    public string Jid { get; set; }

    [JsonProperty("ts")]
    public long Timestamp { get; set; }
  }
}
