using System.Collections.Generic;

using net;

namespace rpc
{
	/// <summary>
	/// Alliances on the "alliance" service: creating, finding and reading alliances, joining,
	/// applying, inviting, changing members and pinging a member.
	/// </summary>
	public class Alliance
	{
		#region Error Codes

		public const int ERROR_ALLIANCE_FAILURE = 200;

		#endregion

		public static ResponsePromise create(string tag, string name, string description)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["tag"] = tag;
			data["name"] = name;
			data["description"] = description;

			return call("create", data);
		}

		/// <summary>
		/// Creates the alliance and sets its options in the same call.
		/// </summary>
		public static ResponsePromise createAndModify(string tag, string name, string description, string invitationalLevel, string insignia, string locale, int ratingRequirement)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["tag"] = tag;
			data["name"] = name;
			data["description"] = description;
			data["invitational_level"] = invitationalLevel;
			data["insignia"] = insignia;
			data["locale"] = locale;
			data["rating_requirement"] = ratingRequirement;

			return call("create_and_modify", data);
		}

		public static ResponsePromise find(string text, string locale, int minRating, bool onlyJoinable)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["text"] = text;
			data["locale"] = locale;
			data["min_rating"] = minRating;
			data["only_joinable"] = onlyJoinable;

			return call("find", data);
		}

		public static ResponsePromise read(string allianceId)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["id"] = allianceId;

			return call("read", data);
		}

		/// <summary>
		/// Joins the player to the alliance, or, sent by an officer with an applicant's id, accepts
		/// that application.
		/// </summary>
		public static ResponsePromise join(string allianceId, int memberId)
		{
			return callMember("join", allianceId, memberId);
		}

		public static ResponsePromise apply(string allianceId, string message)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["id"] = allianceId;
			data["message"] = message;

			return call("apply", data);
		}

		public static ResponsePromise declineApplication(string allianceId, int memberId)
		{
			return callMember("decline_application", allianceId, memberId);
		}

		/// <summary>
		/// Removes a member: the player leaving, or a member being kicked.
		/// </summary>
		public static ResponsePromise remove(string allianceId, int memberId)
		{
			return callMember("remove", allianceId, memberId);
		}

		public static ResponsePromise removeInvite(string allianceId, int invitedUserId)
		{
			return callMember("remove_invite", allianceId, invitedUserId);
		}

		public static ResponsePromise invite(string allianceId, string message, int memberId, string memberName)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["id"] = allianceId;
			data["message"] = message;
			data["uid"] = memberId;
			data["name"] = memberName;

			return call("invite", data);
		}

		public static ResponsePromise modifyalliance(string allianceId, string tag, string name, string description, string invitationalLevel, string insignia, string locale, int ratingRequirement)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["id"] = allianceId;
			data["tag"] = tag;
			data["name"] = name;
			data["description"] = description;
			data["invitational_level"] = invitationalLevel;
			data["insignia"] = insignia;
			data["locale"] = locale;
			data["rating_requirement"] = ratingRequirement;

			return call("modifyalliance", data);
		}

		public static ResponsePromise modifymember(string allianceId, int memberId, string rank, string notes)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["id"] = allianceId;
			data["uid"] = memberId;
			data["rank"] = rank;
			data["notes"] = notes;

			return call("modifymember", data);
		}

		/// <summary>
		/// Pings a member; answered as {cooldown}, the seconds until the next ping.
		/// </summary>
		public static ResponsePromise ping(int memberId)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["uid"] = memberId;

			return call("ping", data);
		}

		/// <summary>
		/// Shares a replay with the alliance: meta names the battle, message is the player's
		/// words with it. The server hands it to the members as a replay transaction.
		/// </summary>
		public static ResponsePromise share_replay(string allianceId, string meta, string message)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["id"] = allianceId;
			data["meta"] = meta;
			data["message"] = message;

			return call("share_replay", data);
		}

		#region Helpers

		/// <summary>
		/// An action on one member of the alliance: {id, uid}.
		/// </summary>
		static ResponsePromise callMember(string action, string allianceId, int memberId)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["id"] = allianceId;
			data["uid"] = memberId;

			return call(action, data);
		}

		/// <summary>
		/// A false reply fails with ERROR_ALLIANCE_FAILURE. Any other reply goes straight to onSuccess.
		/// </summary>
		static ResponsePromise call(string action, Dictionary<string, object> args = null)
		{
			ResponsePromise promise = CYTATEC.instance.call("alliance", action, args);
			promise.onResponse = (object response) =>
			{
				if ((response is bool) && (!((bool)response)))
				{
					promise.onFailure(ERROR_ALLIANCE_FAILURE);
					return;
				}

				promise.onSuccess(response);
			};

			return promise;
		}

		#endregion
	}
}
