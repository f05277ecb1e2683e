// Stand-in for the game's server: the "alliance" service (rpc/Alliance.cs). An alliance is a shared
// record ("alliances") in the form world.alliance.Alliance.init reads: _id, tag, name,
// description, owner, invitational_level, insignia, locale, ratingrequirement, members /
// invites / applications (uid -> {rank, time, lastseen, info {name, cr, rt}}), rankrights, nummembers,
// maxnummembers, rating. A member's player blob names the alliance ("ally"). A request the
// alliance's rules refuse answers the code that Alliance's own checks give for it (204 already a
// member, 205 not allowed to join, 209 rating too low, 210 full, 221 already in an alliance; 220
// no player of the name invited, as JoinFlowHelper reads it).
using System;
using System.Collections.Generic;

namespace GameServer
{
	public sealed partial class Actions
	{
		const string ALLIANCES = "alliances";
		const int ERROR_ALREADY_MEMBER = 204;
		const int ERROR_CANNOT_JOIN = 205;
		const int ERROR_RATING = 209;
		const int ERROR_FULL = 210;
		const int ERROR_IN_ALLIANCE = 221;
		const int ERROR_UNKNOWN_NAME = 220;

		static readonly string[] RANKS = { "none", "member", "vice_leader", "leader" };
		static readonly Dictionary<string, object> RANK_RIGHTS = new Dictionary<string, object>
		{
			{ "leader", new List<object> { "promote", "kick", "invite", "accept", "modify" } },
			{ "vice_leader", new List<object> { "kick", "invite", "accept" } },
			{ "member", new List<object>() },
		};

		void AddAlliance()
		{
			m_actions["alliance/create"] = CreateAlliance;
			m_actions["alliance/create_and_modify"] = CreateAlliance;
			m_actions["alliance/find"] = FindAlliances;
			m_actions["alliance/read"] = ReadAlliance;
			m_actions["alliance/join"] = JoinAlliance;
			m_actions["alliance/apply"] = ApplyToAlliance;
			m_actions["alliance/decline_application"] = (p, a) => Drop(p, a, "accept", "applications");
			m_actions["alliance/remove_invite"] = (p, a) => Drop(p, a, "invite", "invites");
			m_actions["alliance/remove"] = RemoveMember;
			m_actions["alliance/invite"] = Invite;
			m_actions["alliance/modifyalliance"] = ModifyAlliance;
			m_actions["alliance/modifymember"] = ModifyMember;
			m_actions["alliance/ping"] = Ping;
			m_actions["alliance/share_replay"] = ShareReplay;
		}

		// A new alliance led by the player, for settings.AllianceCreateCost; with the fields of
		// modifyalliance when they are sent.
		object CreateAlliance(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			if (AllianceOf(player) != null)
			{
				throw new Refused(ERROR_IN_ALLIANCE);
			}
			long[] resources = Resources(player);
			if (args["name"].ToString().Trim().Length == 0 || !Spend(resources, Numbers(m_settings.ContainsKey("AllianceCreateCost") ? m_settings["AllianceCreateCost"] : null)))
			{
				return false;
			}
			string id = Guid.NewGuid().ToString("N").Substring(0, 12);
			Dictionary<string, object> alliance = new Dictionary<string, object>
			{
				{ "_id", id }, { "owner", player["id"].ToString() }, { "invitational_level", "free_join" }, { "created", Players.Now() },
				{ "members", new Dictionary<string, object>() }, { "invites", new Dictionary<string, object>() },
				{ "applications", new Dictionary<string, object>() }, { "rankrights", RANK_RIGHTS },
				{ "maxnummembers", m_settings.ContainsKey("AllianceMaxMembers") ? m_settings["AllianceMaxMembers"] : 30L },
			};
			SetFields(alliance, args);
			AddMember(alliance, player, "leader");
			Keep(player, resources);
			return SaveAlliance(alliance);
		}

		// The alliances whose name or tag holds the text, of the rating asked for at least; only
		// those a player may join or apply to, and not full, when asked: _id -> alliance.
		object FindAlliances(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			string text = (args["text"] as string ?? "").ToLowerInvariant();
			Dictionary<string, object> found = new Dictionary<string, object>();
			foreach (Dictionary<string, object> alliance in m_players.Records(ALLIANCES))
			{
				Refresh(alliance);
				bool joinable = (alliance["invitational_level"].ToString() == "free_join" || alliance["invitational_level"].ToString() == "apply_invite")
					&& Convert.ToInt64(alliance["nummembers"]) < Convert.ToInt64(alliance["maxnummembers"]);
				if ((alliance["name"].ToString().ToLowerInvariant().Contains(text) || (alliance["tag"] as string ?? "").ToLowerInvariant().Contains(text))
					&& Convert.ToInt64(alliance["rating"]) >= Convert.ToInt64(args["min_rating"]) && (joinable || !(bool)args["only_joinable"]))
				{
					found[alliance["_id"].ToString()] = alliance;
				}
			}
			return found;
		}

		// The alliance; for the player's own alliance that is no more, true (no alliance), and the
		// player leaves it.
		object ReadAlliance(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> alliance = m_players.LoadRecord(ALLIANCES, args["id"].ToString());
			if (alliance != null)
			{
				return Refresh(alliance);
			}
			if (args["id"].ToString() != (Blob(player, "player").ContainsKey("ally") ? Blob(player, "player")["ally"] as string : null))
			{
				return false;
			}
			Blob(player, "player").Remove("ally");
			return true;
		}

		// The player joins (free to join; by invite or accepted application; or, applying to
		// join, with the rating asked for), or an officer with the right to accept takes in a
		// player who applied.
		object JoinAlliance(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> alliance = Alliance(args["id"].ToString());
			string uid = args["uid"].ToString();
			Dictionary<string, object> joining = User(player, Convert.ToInt32(uid));
			string level = alliance["invitational_level"].ToString();
			bool invited = Part(alliance, "invites").ContainsKey(uid) || Part(alliance, "applications").ContainsKey(uid) && uid != player["id"].ToString();
			if (AllianceOf(joining) != null)
			{
				throw new Refused(ERROR_IN_ALLIANCE);
			}
			if (Part(alliance, "members").Count >= Convert.ToInt32(alliance["maxnummembers"]))
			{
				throw new Refused(ERROR_FULL);
			}
			if (uid != player["id"].ToString() ? !HasRight(alliance, player, "accept") || !Part(alliance, "applications").ContainsKey(uid)
				: !invited && level != "free_join" && level != "apply_invite")
			{
				throw new Refused(ERROR_CANNOT_JOIN);
			}
			if (!invited && level == "apply_invite" && Rating(joining) < Convert.ToInt64(alliance.ContainsKey("ratingrequirement") ? alliance["ratingrequirement"] : 0L))
			{
				throw new Refused(ERROR_RATING);
			}
			AddMember(alliance, joining, "member");
			if (joining != player)
			{
				m_players.Save(joining);
			}
			return SaveAlliance(alliance);
		}

		object ApplyToAlliance(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> alliance = Alliance(args["id"].ToString());
			if (AllianceOf(player) != null)
			{
				throw new Refused(ERROR_IN_ALLIANCE);
			}
			Dictionary<string, object> entry = Entry(player, null);
			entry["message"] = args["message"];
			Part(alliance, "applications")[player["id"].ToString()] = entry;
			SaveAlliance(alliance);
			return true;
		}

		// An application or invite dropped by a member with the right to.
		object Drop(Dictionary<string, object> player, Dictionary<string, object> args, string right, string list)
		{
			Dictionary<string, object> alliance = Alliance(args["id"].ToString());
			if (!HasRight(alliance, player, right) || !Part(alliance, list).Remove(args["uid"].ToString()))
			{
				return false;
			}
			SaveAlliance(alliance);
			return true;
		}

		// A member leaves (answered true: no alliance) or is kicked by one of a higher rank with
		// the right to (answered the alliance). The leader who leaves hands the lead to the member
		// who joined first; the last one to leave ends the alliance. The kicked member finds it in its
		// inbox ("alkick": the alliance in its data, its name as the message's text; the action and the
		// alliance's name that Alliance.getMessageHeader/Body read), which drops the alliance at its start.
		object RemoveMember(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> alliance = Alliance(args["id"].ToString());
			Dictionary<string, object> members = Part(alliance, "members");
			string uid = args["uid"].ToString();
			bool leaving = uid == player["id"].ToString();
			if (!members.ContainsKey(uid) || !leaving && (!HasRight(alliance, player, "kick") || RankOf(alliance, player["id"].ToString()) <= RankOf(alliance, uid)))
			{
				return false;
			}
			Dictionary<string, object> member = User(player, Convert.ToInt32(uid));
			Blob(member, "player").Remove("ally");
			members.Remove(uid);
			if (!leaving)
			{
				Dictionary<string, object> notice = AddToInbox(member, player, "alkick", new Dictionary<string, object> { { "allianceid", alliance["_id"] }, { "name", alliance["name"] }, { "message", alliance["name"] } });
				notice["action"] = 500;
				notice["name"] = alliance["name"];
				m_players.Save(member);
				return SaveAlliance(alliance);
			}
			if (members.Count == 0)
			{
				m_players.SaveRecord(ALLIANCES, alliance["_id"].ToString(), null);
				return true;
			}
			if (alliance["owner"].ToString() == uid)
			{
				string heir = null;
				foreach (KeyValuePair<string, object> m in members)
				{
					if (heir == null || Convert.ToInt64(((Dictionary<string, object>)m.Value)["time"]) < Convert.ToInt64(((Dictionary<string, object>)members[heir])["time"]))
					{
						heir = m.Key;
					}
				}
				((Dictionary<string, object>)members[heir])["rank"] = "leader";
				alliance["owner"] = heir;
			}
			SaveAlliance(alliance);
			return true;
		}

		// A player invited, by id or (id 0) by name, by a member with the right to invite. A name
		// no player has is refused with the code the client reads as an unknown player. The invited
		// player finds it in its inbox ("alinv": the alliance and, as a message's, the text in its
		// data, the inviter as its sender), with the action and message that
		// Alliance.getMessageHeader/Body read.
		object Invite(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> alliance = Alliance(args["id"].ToString());
			Dictionary<string, object> invited = Convert.ToInt32(args["uid"]) != 0 ? User(player, Convert.ToInt32(args["uid"]))
				: m_players.All().Find(p => p["name"].ToString() == args["name"] as string);
			if (invited == null)
			{
				throw new Refused(ERROR_UNKNOWN_NAME);
			}
			string uid = invited["id"].ToString();
			if (Part(alliance, "members").ContainsKey(uid))
			{
				throw new Refused(ERROR_ALREADY_MEMBER);
			}
			if (!HasRight(alliance, player, "invite"))
			{
				return false;
			}
			Dictionary<string, object> entry = Entry(invited, null);
			entry["message"] = args["message"];
			Part(alliance, "invites")[uid] = entry;
			SaveAlliance(alliance);
			Dictionary<string, object> notice = AddToInbox(invited, player, "alinv", new Dictionary<string, object> { { "allianceid", alliance["_id"] }, { "name", alliance["name"] }, { "message", args["message"] } });
			notice["action"] = 200;
			notice["message"] = args["message"];
			m_players.Save(invited);
			return true;
		}

		object ModifyAlliance(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> alliance = Alliance(args["id"].ToString());
			if (!HasRight(alliance, player, "modify"))
			{
				return false;
			}
			SetFields(alliance, args);
			return SaveAlliance(alliance);
		}

		// A member's rank and notes set by one with the right to promote; a new leader takes the
		// lead from the one who names him, who becomes vice leader.
		object ModifyMember(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> alliance = Alliance(args["id"].ToString());
			Dictionary<string, object> members = Part(alliance, "members");
			string uid = args["uid"].ToString();
			if (!HasRight(alliance, player, "promote") || !members.ContainsKey(uid) || Array.IndexOf(RANKS, args["rank"].ToString()) <= 0)
			{
				return false;
			}
			Dictionary<string, object> member = (Dictionary<string, object>)members[uid];
			member["rank"] = args["rank"];
			member["notes"] = args["notes"];
			if (args["rank"].ToString() == "leader" && uid != player["id"].ToString())
			{
				((Dictionary<string, object>)members[player["id"].ToString()])["rank"] = "vice_leader";
				alliance["owner"] = uid;
			}
			SaveAlliance(alliance);
			return true;
		}

		// A ping to a fellow member, once each settings.AlliancePingCooldown seconds (3600 when the
		// config gives none): {cooldown}, the seconds to wait, or -1 while the last one's runs.
		object Ping(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			long cooldown = m_settings.ContainsKey("AlliancePingCooldown") ? Convert.ToInt64(m_settings["AlliancePingCooldown"]) : 3600;
			Dictionary<string, object> alliance = AllianceOf(player);
			Dictionary<string, object> pings = Part(player, "pings");
			string uid = args["uid"].ToString();
			if (alliance == null || !Part(alliance, "members").ContainsKey(uid) || pings.ContainsKey(uid) && Convert.ToInt64(pings[uid]) + cooldown > Players.Now())
			{
				return new Dictionary<string, object> { { "cooldown", -1 } };
			}
			pings[uid] = Players.Now();
			return new Dictionary<string, object> { { "cooldown", cooldown } };
		}

		// A replay shared with the alliance, kept in its events and left in the other members' inboxes.
		object ShareReplay(Dictionary<string, object> player, Dictionary<string, object> args)
		{
			Dictionary<string, object> alliance = Alliance(args["id"].ToString());
			if (!Part(alliance, "members").ContainsKey(player["id"].ToString()))
			{
				return false;
			}
			List<object> events = alliance.ContainsKey("events") ? (List<object>)alliance["events"] : new List<object>();
			events.Add(new Dictionary<string, object> { { "uid", player["id"] }, { "name", player["name"] }, { "meta", args["meta"] }, { "message", args["message"] }, { "time", Players.Now() } });
			alliance["events"] = events;
			SaveAlliance(alliance);
			// each other member finds it in its inbox: the sharer, the message and the replay's code
			Dictionary<string, object> blob = Blob(player, "player");
			foreach (string uid in Part(alliance, "members").Keys)
			{
				Dictionary<string, object> member = uid == player["id"].ToString() ? null : m_players.Load(Convert.ToInt32(uid));
				if (member != null)
				{
					Dictionary<string, object> entry = AddToInbox(member, player, "replay", new Dictionary<string, object> { { "i", player["id"] }, { "n", player["name"] }, { "cr", blob.ContainsKey("cr") ? blob["cr"] : 1L } });
					entry["metadata"] = args["meta"];
					entry["message"] = args["message"];
					m_players.Save(member);
				}
			}
			return true;
		}

		// The alliance of that id; an unknown one is refused.
		Dictionary<string, object> Alliance(string id)
		{
			Dictionary<string, object> alliance = m_players.LoadRecord(ALLIANCES, id);
			if (alliance == null)
			{
				throw new Refused(ERROR_FAILURE);
			}
			return alliance;
		}

		// The alliance the player is a member of; null when none.
		Dictionary<string, object> AllianceOf(Dictionary<string, object> player)
		{
			Dictionary<string, object> blob = Blob(player, "player");
			Dictionary<string, object> alliance = blob.ContainsKey("ally") && blob["ally"] != null ? m_players.LoadRecord(ALLIANCES, blob["ally"].ToString()) : null;
			return alliance != null && Part(alliance, "members").ContainsKey(player["id"].ToString()) ? alliance : null;
		}

		// The player of that id: the caller, or one of the stored ones; an unknown one is refused.
		Dictionary<string, object> User(Dictionary<string, object> player, int id)
		{
			Dictionary<string, object> user = id == Convert.ToInt32(player["id"]) ? player : m_players.Load(id);
			if (user == null)
			{
				throw new Refused(Rpc.ERROR_UNKNOWN_USER);
			}
			return user;
		}

		void AddMember(Dictionary<string, object> alliance, Dictionary<string, object> player, string rank)
		{
			string uid = player["id"].ToString();
			Part(alliance, "members")[uid] = Entry(player, rank);
			Part(alliance, "invites").Remove(uid);
			Part(alliance, "applications").Remove(uid);
			Blob(player, "player")["ally"] = alliance["_id"];
		}

		// A member, invite or application entry: its rank, time and the player's info.
		Dictionary<string, object> Entry(Dictionary<string, object> player, string rank)
		{
			Dictionary<string, object> entry = new Dictionary<string, object> { { "time", Players.Now() } };
			if (rank != null)
			{
				entry["rank"] = rank;
			}
			entry["info"] = Info(player);
			return entry;
		}

		Dictionary<string, object> Info(Dictionary<string, object> player)
		{
			Dictionary<string, object> blob = Blob(player, "player");
			return new Dictionary<string, object> { { "name", player["name"] }, { "cr", blob.ContainsKey("cr") ? blob["cr"] : 1L }, { "rt", Rating(player) } };
		}

		static int RankOf(Dictionary<string, object> alliance, string uid)
		{
			Dictionary<string, object> members = Part(alliance, "members");
			return members.ContainsKey(uid) ? Array.IndexOf(RANKS, ((Dictionary<string, object>)members[uid])["rank"].ToString()) : 0;
		}

		static bool HasRight(Dictionary<string, object> alliance, Dictionary<string, object> player, string right)
		{
			string rank = RANKS[Math.Max(0, RankOf(alliance, player["id"].ToString()))];
			return RANK_RIGHTS.ContainsKey(rank) && ((List<object>)RANK_RIGHTS[rank]).Contains(right);
		}

		// The alliance's own fields sent (those left null stay as they are).
		static void SetFields(Dictionary<string, object> alliance, Dictionary<string, object> args)
		{
			foreach (string key in new[] { "tag", "name", "description", "invitational_level", "insignia", "locale" })
			{
				if (args.ContainsKey(key) && args[key] != null)
				{
					alliance[key] = args[key];
				}
			}
			if (args.ContainsKey("rating_requirement"))
			{
				alliance["ratingrequirement"] = args["rating_requirement"];
			}
		}

		// The members' info as they are now (last seen when their player was last saved), their
		// number and rating (the sum of theirs).
		Dictionary<string, object> Refresh(Dictionary<string, object> alliance)
		{
			long rating = 0;
			foreach (KeyValuePair<string, object> m in Part(alliance, "members"))
			{
				Dictionary<string, object> member = m_players.Load(int.Parse(m.Key));
				if (member != null)
				{
					((Dictionary<string, object>)m.Value)["info"] = Info(member);
					((Dictionary<string, object>)m.Value)["lastseen"] = member["date_modified"];
				}
				rating += Convert.ToInt64(((Dictionary<string, object>)((Dictionary<string, object>)m.Value)["info"])["rt"]);
			}
			alliance["nummembers"] = (long)Part(alliance, "members").Count;
			alliance["rating"] = rating;
			return alliance;
		}

		Dictionary<string, object> SaveAlliance(Dictionary<string, object> alliance)
		{
			m_players.SaveRecord(ALLIANCES, alliance["_id"].ToString(), alliance);
			return Refresh(alliance);
		}
	}
}
