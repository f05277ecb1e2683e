using System.Collections.Generic;

using net;

namespace rpc
{
	/// <summary>
	/// The player's account on the "user" service: creating and signing in the account, reading
	/// its saved state, renaming, linking a platform account, moving the account to another
	/// device with a transfer code, and reporting other players.
	/// Replies go to onSuccess as they come: a false reply to authenticate is read by CYTATEC
	/// itself, and link and transfer replies are told apart by the callers.
	/// </summary>
	public class User
	{
		public static ResponsePromise create(string password)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("password", password);
			
			return call("create", args);
		}
		
		public static ResponsePromise authenticate(int userId, string password)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("id", userId);
			args.Add("password", password);
			
			return call("authenticate", args);
		}
		
		/// <summary>
		/// The user's saved blob, as UserSerialization.load reads it.
		/// </summary>
		public static ResponsePromise read(int userId)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("id", userId);
			
			return call("read", args);
		}
		
		/// <summary>
		/// The server answers with the name it kept, which may differ from the one asked for.
		/// </summary>
		public static ResponsePromise rename(string name)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("name", name);
			
			return call("rename", args);
		}
		
		/// <summary>
		/// Links the signed-in platform account to this user. A dictionary reply names the account
		/// or user that already holds it; any other reply means linked.
		/// </summary>
		public static ResponsePromise link()
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			string gameCenterId = Platform.GameCenterManager.id;
			if (!string.IsNullOrEmpty(gameCenterId))
			{
				args.Add(Platform.GameCenterManager.PREF_GAME_CENTER_ID, gameCenterId);
			}
			string playGameServicesId = Platform.PlayGameServicesManager.id;
			if (!string.IsNullOrEmpty(playGameServicesId))
			{
				args.Add(Platform.PlayGameServicesManager.PREF_GPGS_ID, playGameServicesId);
			}
			
			return call("link", args);
		}
		
		/// <summary>
		/// Looks up the game users behind platform ids. The reply holds one dictionary per kind
		/// of id sent, each mapping a platform id to {game_uid, name}. A null list is left out.
		/// </summary>
		public static ResponsePromise lookup(string[] gameCenterIds, string[] playGameServicesIds)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			if (gameCenterIds != null)
			{
				args.Add(Platform.GameCenterManager.PREF_GAME_CENTER_ID, gameCenterIds);
			}
			if (playGameServicesIds != null)
			{
				args.Add("gpgs_id", playGameServicesIds);
			}
			
			return call("lookup", args);
		}
		
		/// <summary>
		/// Without a code: asks for this account's transfer code, answered as {code}.
		/// </summary>
		public static ResponsePromise transfer()
		{
			return call("transfer", null);
		}
		
		/// <summary>
		/// With a code alone: looks up the account that the code belongs to, answered as {id, name}.
		/// </summary>
		public static ResponsePromise transfer(string code)
		{
			return transfer(code, false, null);
		}
		
		/// <summary>
		/// With redeem set: moves that account to this device, answered as {id} or, when the
		/// password does not match, as {collision, name}.
		/// </summary>
		public static ResponsePromise transfer(string code, bool redeem, string password)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("code", code);
			if (redeem)
			{
				args.Add("redeem", true);
				args.Add("password", password);
			}
			
			return call("transfer", args);
		}
		
		/// <summary>
		/// Reports another player; the message is the one that was tapped and may be null.
		/// </summary>
		public static ResponsePromise report(int userId, string reason, string message)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("uid", userId);
			args.Add("reason", reason);
			if (message != null)
			{
				args.Add("message", message);
			}
			
			return call("report", args);
		}
		
		/// <summary>
		/// Tells the server the state reached after the inbox's rewards were applied on the
		/// client: resources, tier points, tutorial progress and rating at the given time. A null
		/// inbox sends the player's transactions as the client keeps them (the ids dealt with, the
		/// rewards owed), with their rewards and losses, and the rating prompt's answer.
		/// </summary>
		public static ResponsePromise update_from_inbox(List<object> inbox, long time, int[] resources, int points, object tutorial, int rating)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			if (inbox != null)
			{
				args.Add(world.Player.PLAYER_INBOX, inbox);
			}
			else
			{
				// The transactions dealt with, and what they left: the rewards and the losses shown.
				world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
				args.Add(world.Player.PLAYER_INBOX, player.Transactions.save());
				args.Add(world.Player.PLAYER_REWARDS, player.Rewards.save());
				args.Add(world.Player.PLAYER_INVASION_DATA, player.InvasionData.save());
				args.Add(world.Player.PLAYER_RATE_GAME, player.RateGame.save());
			}
			args.Add("ts", time);
			args.Add(world.Player.PLAYER_RESOURCES, resources);
			args.Add(world.Player.PLAYER_POINTS, points);
			args.Add(world.Player.PLAYER_TUTORIAL, tutorial);
			args.Add(world.Player.PLAYER_RATING, rating);
			
			return call("update_from_inbox", args);
		}
		
		#region Helpers
		
		static ResponsePromise call(string action, Dictionary<string, object> args)
		{
			return CYTATEC.instance.call("user", action, args);
		}
		
		#endregion
	}
}
