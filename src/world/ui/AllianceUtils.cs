using System.Collections.Generic;
using UnityEngine;
using net;
using settings;
using utils;
using world.alliance;
using Json = System.Collections.Generic.Dictionary<string, object>;

namespace world.ui
{
	/// <summary>
	/// The rows of the alliance pages: an alliance, a member or a friend drawn into a row, the
	/// player's own row marked, and the list scrolled to a row.
	/// </summary>
	public static class AllianceUtils
	{
		/// <summary>
		/// The game ids of the player's platform friends (Game Center's and Play Games') whose game
		/// id is known.
		/// </summary>
		public static List<int> getFriends()
		{
			List<int> friends = new List<int>();
			foreach (string gameId in System.Linq.Enumerable.Concat(Platform.GameCenterManager.friends.Values, Platform.PlayGameServicesManager.friends.Values))
			{
				int id;
				if (int.TryParse(gameId, out id) && !friends.Contains(id))
				{
					friends.Add(id);
				}
			}
			return friends;
		}

		/// <summary>
		/// A player as the match returns it is listed when it has an id and a name and is not the
		/// player.
		/// </summary>
		public static bool isFriendValid(Json member)
		{
			if (member == null)
			{
				return false;
			}
			int id = SettingsReader.getPossibleInt(member, "id");
			return id > 0 && id != CYTATEC.instance.getUserId() && !string.IsNullOrEmpty(SettingsReader.getPossibleString(member, "name"));
		}

		public static void setupAllianceMember(GameObject row, int index, Json member)
		{
			row.setLabel("Label RowNumber", (index + 1).ToString());
			row.setLabel("Label Name", SettingsReader.getPossibleString(member, "name"));
			row.setLabel("Label Ratings", SettingsReader.getPossibleInt(member, "rt").ToString());
			row.setLabel("Label CR", SettingsReader.getPossibleInt(member, "cr").ToString());
			setPanel(row, SettingsReader.getPossibleInt(member, "id") == CYTATEC.instance.getUserId());
		}

		public static void setupAlliance(GameObject row, int index, AllianceInfo info)
		{
			row.setLabel("Label RowNumber", (index + 1).ToString());
			row.setLabel("Label Name", info.Name);
			row.setLabel("Label Ratings", info.Rating.ToString());
			row.setLabel("Label Members", Localizer.lookup("ui", "alliance_numMembers", new Dictionary<string, string> {
				{ "value", info.NumMembers.ToString() }, { "max", info.MaxNumMembers.ToString() } }));
			row.setLabel("Label Type", Alliance.InviteLocale(info.InvitationalLevel));
			Transform insignia = row.getTransform("Sprite Insignia");
			insignia.gameObject.SetActive(true);
			UI.AllianceBadge.CreateOnSprite(insignia.gameObject, info.Insignia, true);
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			setPanel(row, info.Id == player.Alliance);
		}

		/// <summary>
		/// Marks the row as the player's own (or the player's alliance) by its highlight.
		/// </summary>
		public static void setPanel(GameObject row, bool self)
		{
			Transform highlight = row.getTransform("Sprite Self");
			if (highlight != null)
			{
				highlight.gameObject.SetActive(self);
			}
		}

		/// <summary>
		/// Scrolls a list of count rows so that the row at index is in view (as near the top as
		/// the list's end allows).
		/// </summary>
		public static void centerOn(UIScrollView scroll, sw_UIWrapContent wrapContent, int count, int index)
		{
			if (index <= 0 || index >= count)
			{
				return;
			}
			float offset = index * wrapContent.itemSize;
			scroll.MoveRelative(scroll.canMoveHorizontally ? new Vector3(-offset, 0f, 0f) : new Vector3(0f, offset, 0f));
			scroll.RestrictWithinBounds(true);
		}
	}
}
