/*
 * Keeps the client's picture of the player's own alliance and sends every alliance request to the
 * server. One static instance, PlayerAlliance, is built by load from a server dictionary. That
 * dictionary fills the member, invite, application and blacklist directories, the rank-rights
 * mapping and the blacklist timeouts. Each request method starts an RPC and attaches closures made
 * by the OnRPC factories. Most success closures rebuild PlayerAlliance from the response through
 * updatePlayerAlliance, which also writes the alliance id onto the home player. They then fire the
 * static events in a fixed order: the specific event, then onAllianceChanged, then the caller's
 * onResult. Check methods such as canInvite and canPlayerJoin combine local directories with
 * server time to give an AllianceResult without a round trip.
 */
using net;
using rpc;
using settings;
using utils;
using UnityEngine;
using System.Linq;
using System;
using System.Collections.Generic;


namespace world.alliance
{
    /// <summary>
    /// Instances come only from load, because the constructor is private; a loaded instance becomes
    /// the player's alliance only when a success handler passes it to setAllianceHelper.
    /// </summary>
    public class Alliance
    {
        /// <summary>
        /// Static event hooks shared by every instance; each is invoked only after a null check,
        /// and because they are plain fields, assigning one replaces any earlier handler unless +=
        /// is used.
        /// </summary>
        public static Alliance.OnError onError = null;
        public static Alliance.OnAllianceChanged onAllianceChanged = null;
        public static Alliance.OnAllianceMemberJoined onAllianceMemberJoined = null;
        public static Alliance.OnAllianceMemberLeft onAllianceMemberLeft = null;
        public static Alliance.OnAllianceMemberLeftPre onAllianceMemberLeftPre = null;
        public static Alliance.OnAllianceMemberRemoved onAllianceMemberRemoved = null;
        public static Alliance.OnAllianceMemberAcceptApplication onAllianceMemberAcceptApplication = null;
        public static Alliance.OnAllianceMemberDeclineApplication onAllianceMemberDeclineApplication = null;
        public static Alliance.OnAllianceFindResult onAllianceFindResult = null;
        public static Alliance.OnAllianceCreated onAllianceCreated = null;
        public static Alliance.OnAllianceIdSetToNull onAllianceIdSetToNull = null;
        /// <summary>
        /// The player's own alliance, written only by setAllianceHelper and cleared by destroy;
        /// alliances fetched with read or find are never stored here.
        /// </summary>
        private static Alliance m_alliance = null;
        private AllianceInfo m_allianceInfo = null;
        /// <summary>
        /// Replaced on every successful find; a failed search leaves the previous result in place.
        /// </summary>
        private static AllianceDirectory m_lastSearchResult = null;

        /// <summary>
        /// Action codes carried in inbox message data, spaced by 100 (0x64 is 100); getMessageBody
        /// and getMessageHeader compare the "action" value against them.
        /// </summary>
        private const int MESSAGE_TYPE_REJECT = 0x64;
        private const int MESSAGE_TYPE_INVITE = 200;
        private const int MESSAGE_TYPE_ACCEPT = 300;
        private const int MESSAGE_TYPE_APPLY = 400;
        private const int MESSAGE_TYPE_KICK = 500;
        private const int MESSAGE_TYPE_PROMOTE = 600;
        private const int MESSAGE_TYPE_DEMOTE = 700;

        /// <summary>
        /// Null while the player has no alliance; canPlayerJoin relies on that to refuse players
        /// who already belong to one.
        /// </summary>
        public static Alliance PlayerAlliance
        {
            get
            {
                return m_alliance;
            }
        }

        public AllianceInfo Info
        {
            get
            {
                return m_allianceInfo;
            }
        }

        /// <summary>
        /// Null until the first successful find.
        /// </summary>
        public static AllianceDirectory LastSearchResult
        {
            get
            {
                return m_lastSearchResult;
            }
        }

        /// <summary>
        /// Clears only the static reference; unlike setAllianceHelper(null), the home player's
        /// alliance id is left as it was and onAllianceIdSetToNull does not fire.
        /// </summary>
        public static void destroy()
        {
            m_alliance = null;
        }

        /// <summary>
        /// These four directories stay null when the server data lacked their key, because init
        /// assigns them only when the key exists.
        /// </summary>
        public MemberDirectory Members
        {
            get
            {
                return m_members;
            }
        }

        public MemberDirectory Invites
        {
            get
            {
                return m_invites;
            }
        }

        public MemberDirectory Blacklist
        {
            get
            {
                return m_blacklist;
            }
        }

        public MemberDirectory Applications
        {
            get
            {
                return m_applications;
            }
        }

        private Alliance()
        {
        }

        /// <summary>
        /// The enum name forms the lookup key, so InvitationalLevel.invite_only is looked up as
        /// "alliancecreate_invite_only" in the "ui" table.
        /// </summary>
        public static string InviteLocale(InvitationalLevel level)
        {
            string invitelevel = level.ToString();
            return Localizer.lookup("ui", "alliancecreate_" + invitelevel, null);
        }

        /// <summary>
        /// A rating of 0 shows the localized "none" text; any other value, e.g. 1500, is shown as
        /// its digits "1500".
        /// </summary>
        public static string RatingAsString(int rating)
        {
            if (rating == 0)
            {
                return Localizer.lookup("ui", "none", null);
            }
            else
            {
                return rating.ToString();
            }
        }

        /// <summary>
        /// Builds the localized inbox text for an alliance message. The optional name and rank are
        /// read first, and rank is localized before the action is matched. Each action then picks
        /// its template and substitution, e.g. action 500 with name "Bo" fills the kick template
        /// with "Bo".
        /// </summary>
        public static string getMessageBody(Dictionary<string, object> data, string sender)
        {
            int action = settings.SettingsReader.getPossibleInt(data, "action");
            if (action > 0)
            {
                string name = settings.SettingsReader.getPossibleString(data, "name");
                string rank = settings.SettingsReader.getPossibleString(data, "rank");
                // The raw rank becomes the key "alliancemember_rank_" plus the rank, so the
                // promote and demote texts show a translated rank; an absent rank stays null.
                if (rank != null)
                {
                    rank = Localizer.lookup("ui", "alliancemember_rank_" + rank, null);
                }
                // Action codes are the MESSAGE_TYPE constants.
                // Zero, negative or unknown actions give null.
                if (action == MESSAGE_TYPE_REJECT)
                {
                    return Localizer.lookup("alliances", "reject", Localizer.sub("name", name));
                }
                if (action == MESSAGE_TYPE_INVITE)
                {
                    // Only the invite and apply texts carry a free-text message, so only those
                    // branches read it.
                    string message = settings.SettingsReader.getPossibleString(data, "message");
                    Dictionary<string, string> dictionary = new Dictionary<string, string>();
                    dictionary.Add("name", name);
                    dictionary.Add("msg", message);
                    return Localizer.lookup("alliances", "invite", dictionary);
                }
                if (action == MESSAGE_TYPE_ACCEPT)
                {
                    return Localizer.lookup("alliances", "accept", Localizer.sub("name", name));
                }
                if (action == MESSAGE_TYPE_APPLY)
                {
                    string message = settings.SettingsReader.getPossibleString(data, "message");
                    Dictionary<string, string> dictionary2 = new Dictionary<string, string>();
                    // The apply text names the sender argument rather than the data's "name"
                    // field, since the applicant is the one who sent the message.
                    dictionary2.Add("name", sender);
                    dictionary2.Add("msg", message);
                    return Localizer.lookup("alliances", "applyInboxMessage", dictionary2);
                }
                else if (action == MESSAGE_TYPE_KICK)
                {
                    return Localizer.lookup("alliances", "kick", Localizer.sub("name", name));
                }
                else if (action == MESSAGE_TYPE_PROMOTE)
                {
                    return Localizer.lookup("alliances", "promoteInboxMessage", Localizer.sub("rank", rank));
                }
                else if (action == MESSAGE_TYPE_DEMOTE)
                {
                    return Localizer.lookup("alliances", "demoteInboxMessage", Localizer.sub("rank", rank));
                }
            }
            return null;
        }

        /// <summary>
        /// Only five of the seven action codes have a header here; promote, demote and any other
        /// action get null even though getMessageBody has text for promote and demote.
        /// </summary>
        public static string getMessageHeader(Dictionary<string, object> data)
        {
            int action = settings.SettingsReader.getPossibleInt(data, "action");
            if (action > 0)
            {
                if (action == MESSAGE_TYPE_REJECT)
                {
                    return Localizer.lookup("alliances", "rejectHeader", null);
                }
                if (action == MESSAGE_TYPE_INVITE)
                {
                    return Localizer.lookup("alliances", "inviteHeader", null);
                }
                if (action == MESSAGE_TYPE_ACCEPT)
                {
                    return Localizer.lookup("alliances", "acceptHeader", null);
                }
                if (action == MESSAGE_TYPE_APPLY)
                {
                    return Localizer.lookup("alliances", "applyHeader", null);
                }
                if (action == MESSAGE_TYPE_KICK)
                {
                    return Localizer.lookup("alliances", "kickHeader", null);
                }
            }
            return null;
        }

        /// <summary>
        /// Keys of the server alliance dictionary; init reads members, invites, applications,
        /// rankrights, blacklist and the three timeout keys from it.
        /// </summary>
        public const int NAME_MAX_LENGTH = 24;
        public const string KEY_ID = "_id";
        public const string KEY_NAME = "name";
        public const string KEY_TAG = "tag";
        public const string KEY_DESCRIPTION = "description";
        public const string KEY_OWNER = "owner";
        public const string KEY_MEMBERS = "members";
        public const string KEY_INVITATIONAL_LEVEL = "invitational_level";
        public const string KEY_APPLICATIONS = "applications";
        public const string KEY_INVITES = "invites";
        public const string KEY_CREATED_AT_TS = "created";
        public const string KEY_EVENTS = "events";
        public const string KEY_JOINED_TS = "joined";
        public const string KEY_RATING_REQUIREMENT = "ratingrequirement";
        public const string KEY_LOCALE = "locale";
        public const string KEY_INSIGNIA = "insignia";
        public const string KEY_NUM_MEMBERS = "nummembers";
        public const string KEY_MAX_NUM_MEMBERS = "maxnummembers";
        public const string KEY_RATING = "rating";
        public const string KEY_RANK_RIGHTS = "rankrights";
        public const string KEY_BLACKLIST = "blacklist";
        /// <summary>
        /// OfficerLimitReached compares the count of vice_leader members with this, so a third vice
        /// leader reaches the limit.
        /// </summary>
        public const int MAX_NUM_OFFICERS = 3;
        public const string KEY_TIMEOUT_BLACKLIST_APPLY = "timeout_apply";
        public const string KEY_TIMEOUT_BLACKLIST_INVITE = "timeout_invite";
        public const string KEY_TIMEOUT_BLACKLIST_KICK = "timeout_kick";

        /// <summary>
        /// Keyed by member id; invites and applications hold pending entries, and the blacklist
        /// holds per-action blacklist timestamps.
        /// </summary>
        private MemberDirectory m_members = null;
        private MemberDirectory m_invites = null;
        private MemberDirectory m_blacklist = null;
        private MemberDirectory m_applications = null;
        /// <summary>
        /// Maps each rank to the collection of right names that memberHasRight searches.
        /// </summary>
        private AllianceRankRightsMapping m_rankrightsMapping = null;
        /// <summary>
        /// Timeout lengths added to stored timestamps and compared with TimeUtils.getServerTime;
        /// each stays 0 when the server sends no value, so the stored timestamp alone then decides.
        /// </summary>
        private int m_timeoutBlacklistInvite;
        private int m_timeoutBlacklistApply;
        private int m_timeoutBlacklistKick;


        public delegate void OnAllianceFindResult(AllianceDirectory alliances);
        public delegate void OnError(int code);
        public delegate void OnAllianceChanged();
        public delegate void OnAllianceMemberJoined(int memberid);
        public delegate void OnAllianceMemberLeft(int memberid);
        public delegate void OnAllianceMemberLeftPre(int memberid);
        public delegate void OnAllianceMemberRemoved(int memberid);
        public delegate void OnAllianceMemberAcceptApplication(int memberid);
        public delegate void OnAllianceMemberDeclineApplication(int memberid);
        public delegate void OnAllianceCreated();
        public delegate void OnAllianceIdSetToNull();

        /// <summary>
        /// Success paths pass a default AllianceResult; failure paths pass one built from the
        /// server error code.
        /// </summary>
        public delegate void AllianceDelegate(AllianceResult result);

        /// <summary>
        /// The info is loaded unconditionally. Each directory and the rank rights are loaded only
        /// when their key exists, and the blacklist and timeouts also need a non-null value.
        /// Timeouts go through ToString and int.Parse, so 3600 sent as a number or as the string
        /// "3600" both give 3600; a non-numeric value throws FormatException.
        /// </summary>
        public void init(Dictionary<string, object> data)
        {
            m_allianceInfo = AllianceInfo.load(data);

            if (data.ContainsKey(KEY_MEMBERS))
            {
                m_members = MemberDirectory.load(data[KEY_MEMBERS]);
            }

            if (data.ContainsKey(KEY_INVITES))
            {
                m_invites = MemberDirectory.load(data[KEY_INVITES]);
            }

            if (data.ContainsKey(KEY_APPLICATIONS))
            {
                m_applications = MemberDirectory.load(data[KEY_APPLICATIONS]);
            }

            if (data.ContainsKey(KEY_RANK_RIGHTS))
            {
                m_rankrightsMapping = AllianceRankRightsMapping.load(data[KEY_RANK_RIGHTS]);
            }

            if (data.ContainsKey(KEY_BLACKLIST) && data[KEY_BLACKLIST] != null)
            {
                m_blacklist = MemberDirectory.load(data[Alliance.KEY_BLACKLIST]);
            }

            if (data.ContainsKey(KEY_TIMEOUT_BLACKLIST_APPLY) && data[KEY_TIMEOUT_BLACKLIST_APPLY] != null)
            {
                m_timeoutBlacklistApply = int.Parse(data[KEY_TIMEOUT_BLACKLIST_APPLY].ToString());
            }

            if (data.ContainsKey(KEY_TIMEOUT_BLACKLIST_INVITE) && data[KEY_TIMEOUT_BLACKLIST_INVITE] != null)
            {
                m_timeoutBlacklistInvite = int.Parse(data[KEY_TIMEOUT_BLACKLIST_INVITE].ToString());
            }

            if (data.ContainsKey(KEY_TIMEOUT_BLACKLIST_KICK) && data[KEY_TIMEOUT_BLACKLIST_KICK] != null)
            {
                m_timeoutBlacklistKick = int.Parse(data[KEY_TIMEOUT_BLACKLIST_KICK].ToString());
            }
        }

        /// <summary>
        /// The argument must be a Dictionary&lt;string, object&gt;, otherwise the cast throws
        /// InvalidCastException; the result is not registered as the player's alliance.
        /// </summary>
        public static Alliance load(object data)
        {
            Alliance info = new Alliance();

            info.init((Dictionary<string, object>)data);

            return info;
        }

        /// <summary>
        /// Resolves the member's rank and then searches that rank's rights; a non-member has rank
        /// none and gets false before the mapping is consulted.
        /// </summary>
        public bool memberHasRight(int memberId, string right)
        {
            AllianceRank rank = getRankForMember(memberId);

            if (rank == AllianceRank.none)
            {
                return false;
            }

            return m_rankrightsMapping[rank].Contains(right);
        }

        /// <summary>
        /// Membership is decided by Members alone, so invited or applying players get none.
        /// </summary>
        public AllianceRank getRankForMember(int memberId)
        {
            if (Members.ContainsKey(memberId))
            {
                return Members[memberId].Rank;
            }

            return AllianceRank.none;
        }

        public MemberInfo getMemberInfo(int memberId)
        {
            if (Members.ContainsKey(memberId))
            {
                return Members[memberId].Info;
            }

            return null;
        }
        /// <summary>
        /// Only vice_leader members count as officers here; the leader is not included.
        /// </summary>
        public bool OfficerLimitReached()
        {
            return NumOfficers() >= MAX_NUM_OFFICERS;
        }

        public int NumOfficers()
        {
            return NumRank(AllianceRank.vice_leader);
        }

        private int NumRank(AllianceRank rank)
        {
            int num = 0;
            foreach (MemberEntry entry in Members.Values)
            {
                if (entry.Rank == rank)
                {
                    num++;
                }
            }

            return num;
        }

        /// <summary>
        /// Counts members whose Info marks them as payers, so every member entry needs its Info
        /// set.
        /// </summary>
        public int NumPayers()
        {
            int num = 0;
            foreach (MemberEntry entry in Members.Values)
            {
                if (entry.Info.Payer)
                {
                    num++;
                }
            }

            return num;
        }
        public bool isMember(int memberId)
        {
            return getRankForMember(memberId) != AllianceRank.none;
        }

        /// <summary>
        /// Returns at once; the outcome arrives through the promise. On success the response
        /// becomes PlayerAlliance, then onAllianceCreated, onAllianceChanged and onResult fire.
        /// </summary>
        public static void create(string tag, string name, string description, AllianceDelegate onResult = null)
        {
            ResponsePromise promise = rpc.Alliance.create(tag, name, description);
            promise.onSuccess = OnRPCAllianceCreateSuccess(onResult);
            promise.onFailure = OnRPCAllianceFailure(onResult);
        }

        /// <summary>
        /// The same as create, but the settings are sent in the same call, with the invitational
        /// level as its enum name.
        /// </summary>
        public static void createAndModify(string tag, string name, string description, InvitationalLevel invitational_level, string insignia, string locale, int rating_requirement, AllianceDelegate onResult=null)
        {
            ResponsePromise promise = rpc.Alliance.createAndModify(tag, name, description, invitational_level.ToString(), insignia, locale, rating_requirement);
            promise.onSuccess = OnRPCAllianceCreateSuccess(onResult);
            promise.onFailure = OnRPCAllianceFailure(onResult);
        }

        /// <summary>
        /// By default it searches all "en_UN" alliances with no minimum rating, including full
        /// ones; on success the parsed directory is stored in LastSearchResult before
        /// onAllianceFindResult sees it.
        /// </summary>
        public static void find(string text, string locale = "en_UN", int min_rating = 0, bool only_joinable = false, AllianceDelegate onResult = null)
        {
            ResponsePromise promise = rpc.Alliance.find(text, locale, min_rating, only_joinable);
            promise.onSuccess = OnRPCAllianceFindSuccess(onResult);
            promise.onFailure = OnRPCAllianceFindFailure(onResult);
        }

        /// <summary>
        /// The success handler only fires onAllianceChanged and onResult; no local directory or
        /// PlayerAlliance is updated.
        /// </summary>
        public static void removeInvite(string allianceid, int invitedUserId, AllianceDelegate onResult = null)
        {
            ResponsePromise promise = rpc.Alliance.removeInvite(allianceid, invitedUserId);
            promise.onSuccess = OnRPCAllianceSuccess(onResult);
            promise.onFailure = OnRPCAllianceFailure(onResult);
        }

        /// <summary>
        /// The static form takes an explicit alliance id; on success the response becomes
        /// PlayerAlliance before onAllianceMemberJoined fires with memberId.
        /// </summary>
        public static void join(string allianceid, int memberId, AllianceDelegate onResult = null)
        {
            ResponsePromise promise = rpc.Alliance.join(allianceid, memberId);
            promise.onSuccess = OnRPCAllianceJoinSuccess(memberId, onResult);
            promise.onFailure = OnRPCAllianceFailure(onResult);
        }

        /// <summary>
        /// The instance form joins this alliance, using Info.Id.
        /// </summary>
        public void join(int memberId, AllianceDelegate onResult = null)
        {
            ResponsePromise promise = rpc.Alliance.join(Info.Id, memberId);
            promise.onSuccess = OnRPCAllianceJoinSuccess(memberId, onResult);
            promise.onFailure = OnRPCAllianceFailure(onResult);
        }

        /// <summary>
        /// No local state changes, whether the call succeeds or fails; success fires only
        /// onAllianceChanged and onResult.
        /// </summary>
        public static void apply(string allianceid, string message, AllianceDelegate onResult = null)
        {
            ResponsePromise promise = rpc.Alliance.apply(allianceid, message);
            promise.onSuccess = OnRPCAllianceSuccess(onResult);
            promise.onFailure = OnRPCAllianceFailure(onResult);
        }

        /// <summary>
        /// Unlike acceptApplication, the success handler does not rebuild PlayerAlliance, so
        /// Applications keeps the declined entry until the alliance is read again.
        /// </summary>
        public void declineApplication(int memberId, AllianceDelegate onResult = null)
        {
            ResponsePromise promise = rpc.Alliance.declineApplication(Info.Id, memberId);
            promise.onSuccess = OnRPCAllianceDeclineApplicationSuccess(memberId, onResult);
            promise.onFailure = OnRPCAllianceFailure(onResult);
        }

        /// <summary>
        /// It sends the same join RPC as join, but the success handler fires
        /// onAllianceMemberAcceptApplication instead of onAllianceMemberJoined.
        /// </summary>
        public void acceptApplication(int memberId, AllianceDelegate onResult = null)
        {
            ResponsePromise promise = rpc.Alliance.join(Info.Id, memberId);
            promise.onSuccess = OnRPCAllianceAcceptApplicationSuccess(memberId, onResult);
            promise.onFailure = OnRPCAllianceFailure(onResult);
        }
        
        /// <summary>
        /// onAllianceMemberLeftPre fires before the request is sent, so subscribers see it even
        /// when the removal then fails. The request is the same one remove sends; only the events
        /// differ. A bool response clears PlayerAlliance.
        /// </summary>
        public void leave(int memberId, AllianceDelegate onResult = null)
        {
            if (Alliance.onAllianceMemberLeftPre != null)
            {   
                Alliance.onAllianceMemberLeftPre(memberId);
            }

            ResponsePromise promise = rpc.Alliance.remove(Info.Id, memberId);
            promise.onSuccess = OnRPCAllianceLeaveSuccess(memberId, onResult);
            promise.onFailure = OnRPCAllianceFailure(onResult);
        }

        /// <summary>
        /// Sends the complete set of settings, with the invitational level as its enum name; the
        /// response replaces PlayerAlliance.
        /// </summary>
        public void modify(string tag, string name, string description, InvitationalLevel invitational_level, string insignia, string locale, int rating_requirement, AllianceDelegate onResult = null)
        {
            ResponsePromise promise = rpc.Alliance.modifyalliance(Info.Id, tag, name, description, invitational_level.ToString(), insignia, locale, rating_requirement);
            promise.onSuccess = OnRPCAllianceModifySuccess(onResult);
            promise.onFailure = OnRPCAllianceFailure(onResult);
        }

        public void remove(int memberId, AllianceDelegate onResult = null)
        {
            ResponsePromise promise = rpc.Alliance.remove(Info.Id, memberId);
            promise.onSuccess = OnRPCAllianceMemberRemoveSuccess(memberId, onResult);
            promise.onFailure = OnRPCAllianceFailure(onResult);
        }

        /// <summary>
        /// Sends the invite with a null member name and an empty message.
        /// </summary>
        public void invite(int memberId, AllianceDelegate onResult = null)
        {
            invite(memberId, null, String.Empty, onResult);
        }

        public void invite(int memberId, string memberName, string msg, AllianceDelegate onResult=null)
        {
            // The local invite entry, stamped with the current server time, is added before the
            // request goes out, and the failure handler does not remove it.
            m_invites[memberId] = new MemberEntry((uint)TimeUtils.getServerTime());
            ResponsePromise promise = rpc.Alliance.invite(Info.Id, msg, memberId, memberName);
            promise.onSuccess = OnRPCAllianceSuccess(onResult);
            promise.onFailure = OnRPCAllianceFailure(onResult);
        }

        /// <summary>
        /// The rank travels as its enum name; the success handler does not rebuild PlayerAlliance,
        /// so Members reflects only changes made locally.
        /// </summary>
        public void modifymember(int memberid, AllianceRank rank, string notes, AllianceDelegate onResult=null)
        {
            ResponsePromise promise = rpc.Alliance.modifymember(Info.Id, memberid, rank.ToString(), notes);
            promise.onSuccess = OnRPCAllianceSuccess(onResult);
            promise.onFailure = OnRPCAllianceFailure(onResult);
        }

        /// <summary>
        /// Raises the member's rank by one enum step in Members, adjusts the caller's own local
        /// rank when needed, then sends the new rank with the member's existing notes. The local
        /// changes are made before the request and are kept if it fails.
        /// </summary>
        public void promotemember(int memberid, AllianceDelegate onResult=null)
        {
            if (Members.ContainsKey(memberid))
            {
                AllianceRank currRank = Members[memberid].Rank;
                // The prefix ++ also changes currRank, so from here on currRank holds the promoted
                // rank and the check below tests what the member became. Stepping past the highest
                // defined rank gives an undefined enum value, and ToString sends it as a number.
                AllianceRank newRank = ++currRank;
                Members[memberid].Rank = newRank;
                // The caller's own id must be a key in Members, otherwise the indexer throws
                // KeyNotFoundException.
                int userId = net.CYTATEC.instance.getUserId();
                AllianceRank yourRank = Members[userId].Rank;

                if ((NumRank(AllianceRank.vice_leader) > MAX_NUM_OFFICERS && currRank == AllianceRank.vice_leader) || //desmontar excess de subcabdills, el cabdill nomes pot promocionar un membre a subcabdill
                    (NumRank(AllianceRank.leader) > 1 && currRank == AllianceRank.leader)) //desmontar excess de cabdills
                {
                    // For example, a leader who promotes a member to leader now has two leaders
                    // counted, so the caller's local rank drops by one step. Only the promoted
                    // member's rank is sent to the server.
                    yourRank--;
                    Members[userId].Rank = yourRank;
                }

                modifymember(memberid, newRank, Members[memberid].Notes, onResult);
            }
            else if (onResult != null)
            {
                // For an unknown member no request is sent and no event fires; the caller just
                // gets a default result.
                onResult(new AllianceResult());
            }
        }

        /// <summary>
        /// Lowers the member's rank by one enum step in Members before the request, with no lower
        /// bound check, and then sends it with the member's existing notes.
        /// </summary>
        public void demotemember(int memberid, AllianceDelegate onResult=null)
        {
            if (Members.ContainsKey(memberid))
            {
                AllianceRank currRank = Members[memberid].Rank;
                AllianceRank newRank = --currRank;
                Members[memberid].Rank = newRank;
                modifymember(memberid, newRank, Members[memberid].Notes, onResult);
            }
            else if (onResult != null)
            {
                onResult(new AllianceResult());
            }
        }

        /// <summary>
        /// Reads any alliance by id; the loaded instance reaches only the caller's onResult and
        /// never replaces PlayerAlliance.
        /// </summary>
        public static void read(string id, AllianceDelegate onResult = null)
        {
            ResponsePromise promise = rpc.Alliance.read(id);
            promise.onSuccess = OnRPCAllianceReadSuccess(onResult);
            promise.onFailure = OnRPCAllianceFailure(onResult);
        }

        /// <summary>
        /// Keeps the static instance and the home player's alliance id in step. Setting null also
        /// clears that id and fires onAllianceIdSetToNull; a non-null value copies its Info.Id onto
        /// the player.
        /// </summary>
        private static void setAllianceHelper(Alliance value)
        {
            m_alliance = value;

            if (m_alliance != null)
            {
                Player.getPlayer(UserSerialization.ELocation.Home).Alliance = m_alliance.Info.Id;
            }
            else
            {
                Player.getPlayer(UserSerialization.ELocation.Home).Alliance = null;

                if (onAllianceIdSetToNull != null)
                {
                    onAllianceIdSetToNull();
                }
            }
        }

        /// <summary>
        /// A null or empty alliance id on the home player skips the RPC. PlayerAlliance is cleared
        /// and a default result goes to the caller at once, so in that case onResult runs before
        /// this method returns.
        /// </summary>
        public static void readPlayerAlliance(AllianceDelegate onResult = null)
        {
            string id = Player.getPlayer(UserSerialization.ELocation.Home).Alliance;

            if ((id != null) && (id != ""))
            {
                ResponsePromise promise = rpc.Alliance.read(id);
                promise.onSuccess = OnRPCAllianceReadPlayerAllianceSuccess(onResult);
                promise.onFailure = OnRPCAllianceFailure(onResult);
            }
            else
            {
                setAllianceHelper(null);

                if (onResult != null)
                {
                    onResult(new AllianceResult());
                }
            }
        }

        /// <summary>
        /// The global onError hears every failure first; the caller's onResult then gets the same
        /// code inside an AllianceResult.
        /// </summary>
        public static ResponsePromise.OnError OnRPCAllianceFailure(Alliance.AllianceDelegate onResult)
        {
            return delegate(int code)
            {
                if (Alliance.onError != null)
                {
                    Alliance.onError(code);
                }

                if (onResult != null)
                {
                    onResult(new AllianceResult(code));
                }
            };
        }

        /// <summary>
        /// The response data is ignored; only onAllianceChanged and onResult fire.
        /// </summary>
        public static ResponsePromise.OnData OnRPCAllianceSuccess(Alliance.AllianceDelegate onResult)
        {
            return delegate(object data)
            {
                if (Alliance.onAllianceChanged != null)
                {
                    Alliance.onAllianceChanged();
                }

                if (onResult != null)
                {
                    onResult(new AllianceResult());
                }
            };
        }

        public static ResponsePromise.OnData OnRPCAllianceFindSuccess(Alliance.AllianceDelegate onResult)
        {
            return delegate(object data)
            {
                // AllianceDirectory.load swallows parse errors, so a malformed response gives an
                // empty or partly filled directory rather than a failure.
                m_lastSearchResult = AllianceDirectory.load(data);

                if (Alliance.onAllianceFindResult != null)
                {
                    Alliance.onAllianceFindResult(Alliance.LastSearchResult);
                }

                if (onResult != null)
                {
                    onResult(new AllianceResult());
                }
            };
        }

        /// <summary>
        /// It behaves the same as OnRPCAllianceFailure: onError first, then onResult with the code.
        /// </summary>
        public static ResponsePromise.OnError OnRPCAllianceFindFailure(Alliance.AllianceDelegate onResult)
        {
            return delegate(int code)
            {
                if (Alliance.onError != null)
                {
                    Alliance.onError(code);
                }

                if (onResult != null)
                {
                    onResult(new AllianceResult(code));
                }
            };
        }

        public static ResponsePromise.OnData OnRPCAllianceReadPlayerAllianceSuccess(Alliance.AllianceDelegate onResult)
        {
            return delegate(object data)
            {
                //The server returns a boolean if there's no alliance tied to the user
                if (data is bool)
                {
                    setAllianceHelper(null);
                }
                else if (Player.getPlayer(UserSerialization.ELocation.Home).Alliance != null)
                {
                    setAllianceHelper(Alliance.load(data));
                }

                if (Alliance.onAllianceChanged != null)
                {
                    Alliance.onAllianceChanged();
                }

                if (onResult != null)
                {
                    onResult(new AllianceResult());
                }
            };
        }

        /// <summary>
        /// Used by the join, leave, remove, accept, create and modify success handlers. Unlike the
        /// read-player handler it does not check the player's current id, so any non-bool response
        /// becomes PlayerAlliance.
        /// </summary>
        private static void updatePlayerAlliance(object data)
        {
            //The server returns a boolean if there's no alliance tied to the user
            if (data is bool)
            {
                setAllianceHelper(null);
            }
            else
            {
                setAllianceHelper(Alliance.load(data));
            }
        }

        public static ResponsePromise.OnData OnRPCAllianceJoinSuccess(int memberid, Alliance.AllianceDelegate onResult)
        {
            return delegate(object data)
            {
                // PlayerAlliance is rebuilt before any event fires, so handlers of the events
                // below already see the new state.
                Alliance.updatePlayerAlliance(data);

                if (Alliance.onAllianceMemberJoined != null)
                {
                    Alliance.onAllianceMemberJoined(memberid);
                }

                if (Alliance.onAllianceChanged != null)
                {
                    Alliance.onAllianceChanged();
                }

                if (onResult != null)
                {
                    onResult(new AllianceResult());
                }
            };
        }

        /// <summary>
        /// Fires onAllianceMemberLeft after the reload; if the response is a bool, PlayerAlliance
        /// is null by the time the event runs.
        /// </summary>
        public static ResponsePromise.OnData OnRPCAllianceLeaveSuccess(int memberid, Alliance.AllianceDelegate onResult)
        {
            return delegate(object data)
            {
                Alliance.updatePlayerAlliance(data);

                if (Alliance.onAllianceMemberLeft != null)
                {
                    Alliance.onAllianceMemberLeft(memberid);
                }

                if (Alliance.onAllianceChanged != null)
                {
                    Alliance.onAllianceChanged();
                }

                if (onResult != null)
                {
                    onResult(new AllianceResult());
                }
            };
        }

        /// <summary>
        /// This is the same sequence as the leave handler, but it fires onAllianceMemberRemoved.
        /// </summary>
        public static ResponsePromise.OnData OnRPCAllianceMemberRemoveSuccess(int memberid, Alliance.AllianceDelegate onResult)
        {
            return delegate(object data)
            {
                Alliance.updatePlayerAlliance(data);

                if (Alliance.onAllianceMemberRemoved != null)
                {
                    Alliance.onAllianceMemberRemoved(memberid);
                }

                if (Alliance.onAllianceChanged != null)
                {
                    Alliance.onAllianceChanged();
                }

                if (onResult != null)
                {
                    onResult(new AllianceResult());
                }
            };
        }

        public static ResponsePromise.OnData OnRPCAllianceAcceptApplicationSuccess(int memberid, Alliance.AllianceDelegate onResult)
        {
            return new ResponsePromise.OnData(delegate(object data)
            {
                Alliance.updatePlayerAlliance(data);

                if (Alliance.onAllianceMemberAcceptApplication != null)
                {
                    Alliance.onAllianceMemberAcceptApplication(memberid);
                }

                if (Alliance.onAllianceChanged != null)
                {
                    Alliance.onAllianceChanged();
                }

                if (onResult != null)
                {
                    onResult(new AllianceResult());
                }
            });
        }

        /// <summary>
        /// Fires the decline event and onAllianceChanged without touching PlayerAlliance.
        /// </summary>
        public static ResponsePromise.OnData OnRPCAllianceDeclineApplicationSuccess(int memberid, Alliance.AllianceDelegate onResult)
        {
            return new ResponsePromise.OnData(delegate(object data)
            {
                if (Alliance.onAllianceMemberDeclineApplication != null)
                {
                    Alliance.onAllianceMemberDeclineApplication(memberid);
                }

                if (Alliance.onAllianceChanged != null)
                {
                    Alliance.onAllianceChanged();
                }

                if (onResult != null)
                {
                    onResult(new AllianceResult());
                }
            });
        }

        public static ResponsePromise.OnData OnRPCAllianceCreateSuccess(Alliance.AllianceDelegate onResult)
        {
            return delegate(object data)
            {
                Alliance.updatePlayerAlliance(data);

                if (Alliance.onAllianceCreated != null)
                {
                    Alliance.onAllianceCreated();
                }


                if (Alliance.onAllianceChanged != null)
                {
                    Alliance.onAllianceChanged();
                }

                if (onResult != null)
                {
                    onResult(new AllianceResult());
                }
            };
        }

        /// <summary>
        /// The response replaces PlayerAlliance; no event specific to modify exists, so only
        /// onAllianceChanged fires.
        /// </summary>
        public static ResponsePromise.OnData OnRPCAllianceModifySuccess(Alliance.AllianceDelegate onResult)
        {
            return delegate(object data)
            {
                Alliance.updatePlayerAlliance(data);

                if (Alliance.onAllianceChanged != null)
                {
                    Alliance.onAllianceChanged();
                }

                if (onResult != null)
                {
                    onResult(new AllianceResult());
                }
            };
        }

        /// <summary>
        /// Uses the server counts in Info rather than Members.Count; for example, 30 members with a
        /// maximum of 30 counts as full.
        /// </summary>
        public bool isFull()
        {
            return (Info.NumMembers >= Info.MaxNumMembers);
        }

        /// <summary>
        /// Checks the current user: an invite entry is enough, while an application counts only
        /// when it carries a non-empty ApplicationToken.
        /// </summary>
        public bool playerIsInvitedOrAccepted()
        {
            int playerId = net.CYTATEC.instance.getUserId();
            if (Invites.ContainsKey(playerId))
            {
                return true;
            }

            if (Applications.ContainsKey(playerId) && !string.IsNullOrEmpty(Applications[playerId].ApplicationToken))
            {
                return true;
            }
            return false;
        }

        public bool playerMeetsRequirements()
        {
            // A rating equal to the requirement passes.
            return Player.getPlayer(UserSerialization.ELocation.Home).Rating >= Info.RatingRequirement;
        }
        
        bool playerHasApplied()
        {
            int playerId = net.CYTATEC.instance.getUserId();
            return m_applications.ContainsKey(playerId);
        }

        /// <summary>
        /// The player can apply again once their earlier application is a full apply timeout old.
        /// For example, with JoinedTS 1000 and a timeout of 3600, applying is allowed from server
        /// time 4600; the sum is done in long.
        /// </summary>
        bool playerCanApply()
        {
            int playerId = net.CYTATEC.instance.getUserId();
            if (!playerHasApplied())
            {
                return true;
            }

            return (((long)m_applications[playerId].JoinedTS + m_timeoutBlacklistApply) <= TimeUtils.getServerTime());
        }

        /// <summary>
        /// It works the same way as playerCanApply, but uses the invite entry and the invite
        /// timeout, for any player id.
        /// </summary>
        bool playerCanBeInvited(int playerId)
        {
            if (!m_invites.ContainsKey(playerId))
            {
                return true;
            }

            return (((long)m_invites[playerId].JoinedTS + m_timeoutBlacklistInvite) <= TimeUtils.getServerTime());
        }

        /// <summary>
        /// Checks run in a fixed order and the first failing one picks the code. For example, a
        /// player who is both a member and an applicant gets the member code; a full alliance is
        /// reported only when every earlier check passes.
        /// </summary>
        public AllianceResult canInvite(int playerId)
        {
            if (m_members.ContainsKey(playerId))
            {
                return new AllianceResult(204);
            }

            if (Applications.ContainsKey(playerId) && !string.IsNullOrEmpty(Applications[playerId].ApplicationToken))
            {
                return new AllianceResult(219);
            }

            if (!playerCanBeInvited(playerId))
            {
                return new AllianceResult(214);
            }

            if (isFull())
            {
                return new AllianceResult(210);
            }

            return new AllianceResult();
        }

        public bool playerIsOnBlacklistApply()
        {
            int playerId = net.CYTATEC.instance.getUserId();
            // The apply blacklist lasts while its timestamp plus the apply timeout is still in the
            // future. For example, with a timestamp of 1000 and a timeout of 600, it blocks until
            // server time 1600 and stops blocking at 1600.
            if (m_blacklist != null && m_blacklist.ContainsKey(playerId) && ((long)m_blacklist[playerId].BlacklistApplyTS + m_timeoutBlacklistApply) > TimeUtils.getServerTime())
            {
                return true;
            }
            return false;
        }

        public bool playerIsOnBlacklistInvite()
        {
            int playerId = net.CYTATEC.instance.getUserId();
            if (m_blacklist != null && m_blacklist.ContainsKey(playerId) && ((long)m_blacklist[playerId].BlacklistInviteTS + m_timeoutBlacklistInvite) > TimeUtils.getServerTime())
            {
                return true;
            }
            return false;
        }

        public bool playerIsOnBlacklistKick()
        {
            int playerId = net.CYTATEC.instance.getUserId();
            if (m_blacklist != null && m_blacklist.ContainsKey(playerId) && ((long)m_blacklist[playerId].BlacklistKickTS + m_timeoutBlacklistKick) > TimeUtils.getServerTime())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Judges whether the current user can join this alliance. Belonging to any alliance fails
        /// first, then a full alliance, then the rules of the invitational level; any level not
        /// handled below gets the final refusal code.
        /// </summary>
        public AllianceResult canPlayerJoin()
        {
            if (Alliance.PlayerAlliance != null)
            {
                return new AllianceResult(221);
            }

            if (isFull())
            {
                return new AllianceResult(210);
            }

            // On apply_invite the kick blacklist refuses first; a rating below the requirement is
            // forgiven only for invited or accepted players.
            if (Info.InvitationalLevel == InvitationalLevel.apply_invite)
            {
                if (playerIsOnBlacklistKick())
                {
                    return new AllianceResult(216);
                }

                if (!playerMeetsRequirements())
                {
                    if (playerIsInvitedOrAccepted())
                    {
                        return new AllianceResult();
                    }
                    else
                    {
                        return new AllianceResult(209);
                    }
                }
                return new AllianceResult();
            }

            if (Info.InvitationalLevel == InvitationalLevel.apply_invite)
            {
                if (playerIsInvitedOrAccepted())
                {
                    return new AllianceResult();
                }

                if (!playerCanApply())
                {
                    return new AllianceResult(212);
                }

                if (playerIsOnBlacklistApply())
                {
                    return new AllianceResult(215);
                }

                if (playerIsOnBlacklistKick())
                {
                    return new AllianceResult(216);
                }

                if (!playerMeetsRequirements())
                {
                    if (playerIsInvitedOrAccepted())
                    {
                        return new AllianceResult();
                    }
                    else
                    {
                        return new AllianceResult(209);
                    }
                }

                return new AllianceResult();
            }

            // On invite_only only an invite or an accepted application lets the player in.
            if (Info.InvitationalLevel == InvitationalLevel.invite_only)
            {
                if (playerIsInvitedOrAccepted())
                {
                    return new AllianceResult();
                }
                return new AllianceResult(205);
            }
            return new AllianceResult(205);
        }

        public string getJoinString()
        {
            // On apply_invite, players without an invite or accepted application see the apply
            // text, and all other cases see the join text.
            if (Info.InvitationalLevel == InvitationalLevel.apply_invite && !playerIsInvitedOrAccepted())
            {
                return Localizer.lookup("ui", "alliancejoin_apply", null);
            }

            return Localizer.lookup("ui", "alliancejoin_join", null);
        }

        static ResponsePromise.OnData OnRPCAllianceReadSuccess(Alliance.AllianceDelegate onResult)
        {

            // The response is parsed only when a caller is waiting; no events fire and
            // PlayerAlliance is left unchanged.
            return delegate(object data)
            {
                if (onResult != null)
                {
                    Alliance alliance = Alliance.load(data);

                    AllianceResult result = new AllianceResult();
                    result.Alliance = alliance;
                    onResult(result);
                }
            };
        }
    }
}
