/*
 * Builds the leaderboard window from a prefab. It asks the server's "leaderboard" "top" call for
 * up to COUNT rows and fills a grid with one clone of a hidden template row per entry. Start blurs
 * the scene behind the window and sends the request. The reply comes later through onTop or
 * onTopFailed, and both return early once close has run, so a late reply never touches a window
 * that is being destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using net;
using Platform;
using UI;
using utils;
using world;

/// <summary>
/// The leaderboards screen: the best players by rating, read from the server, one row each
/// (place, name, rating) with the player's own rating on top. The Play Games button opens the
/// platform's leaderboards while the player is signed in there. Closing calls the handler given
/// to Create.
/// </summary>
public class LeaderboardsController : MonoBehaviour
{
	public delegate void OnEvent();

	/// <summary>
	/// The most rows asked of the server, sent as "count".
	/// </summary>
	private const int COUNT = 50;

	private OnEvent m_onClosed;
	private GameObject m_blurredBackground;
	/// <summary>
	/// Set only by close; it stops late server replies and a second close.
	/// </summary>
	private bool m_closed = false;

	public static void Create(OnEvent onClosed)
	{
		GameObject obj = NGUIUtils.Create("UI/Game/Leaderboards", NGUIUtils.ANCHOR_WINDOWS);
		LeaderboardsController controller = obj.AddComponent<LeaderboardsController>();
		controller.m_onClosed = onClosed;
		NGUIUtils.setTarget(obj, obj);
	}

	private void Start()
	{
		m_blurredBackground = BlurredBackBufferDeferred.Create(null, Camera.main);
		BlurredBackBufferDeferred blur = m_blurredBackground.GetComponent<BlurredBackBufferDeferred>();
		// The window itself is left out of the blur, so only the scene behind it is blurred.
		blur.ExcludeFromBlur(gameObject);
		blur.Parent = transform;
		blur.Depth = 0;

		Player player = Player.getPlayer(UserSerialization.ELocation.Home);
		NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("ui", "leaderboards_header"));
		NGUIUtils.setLabel(gameObject, "Label Rating", Localizer.formatNumber(player.Rating));
		NGUIUtils.setClick(gameObject, "Button Close", close);

		Transform platform = UnityUtils.getTransform(gameObject, "Button Play Games");
		platform.gameObject.SetActive(LeaderboardsManager.active);
		NGUIUtils.setClick(platform.gameObject, LeaderboardsManager.show, true);

		// Kept hidden until a failure or an empty reply shows it.
		UnityUtils.getTransform(gameObject, "Label Empty").gameObject.SetActive(false);
		Dictionary<string, object> args = new Dictionary<string, object>();
		args.Add("board", LeaderboardsManager.LEADERBOARD_PLAYER_RATING);
		args.Add("count", COUNT);
		ResponsePromise promise = CYTATEC.instance.call("leaderboard", "top", args);
		promise.onSuccess = onTop;
		promise.onFailure = onTopFailed;
	}

	/// <summary>
	/// The reply is a list of rows, each with the player's "id", "name", "rating" and alliance
	/// ("a_id"), best first. A tap on a row opens the player's card.
	/// </summary>
	private void onTop(object data)
	{
		if (m_closed)
		{
			return;
		}
		List<object> rows = data as List<object>;
		if (rows == null || rows.Count == 0)
		{
			// A reply that is not a list, or is empty, goes through the failure path with code 0,
			// which shows the empty label.
			onTopFailed(0);
			return;
		}

		Transform grid = UnityUtils.getTransform(gameObject, "Grid");
		GameObject rowTemplate = UnityUtils.getTransform(grid.gameObject, "Row").gameObject;
		// The template stays hidden; each entry is a clone of it added under the grid.
		rowTemplate.SetActive(false);
		int place = 1;
		foreach (object entry in rows)
		{
			Dictionary<string, object> row = entry as Dictionary<string, object>;
			if (row == null)
			{
				// A row that is not a dictionary is skipped and takes no place number, so the
				// places shown stay consecutive.
				continue;
			}
			GameObject item = NGUITools.AddChild(grid.gameObject, rowTemplate);
			// Zero-padding keeps name order equal to place order: "009" sorts before "012", while
			// "9" would sort after "12".
			item.name = place.ToString("D3");
			item.SetActive(true);
			NGUIUtils.setLabel(item, "Label Place", place.ToString());
			NGUIUtils.setLabel(item, "Label Name", row.ContainsKey("name") ? row["name"].ToString() : string.Empty);
			// A missing rating shows as 0.
			int rating = row.ContainsKey("rating") ? System.Convert.ToInt32(row["rating"]) : 0;
			NGUIUtils.setLabel(item, "Label Rating", Localizer.formatNumber(rating));
			UI.PlayerInfo info = new UI.PlayerInfo
			{
				PlayerId = settings.SettingsReader.getPossibleInt(row, "id"),
				PlayerName = settings.SettingsReader.getPossibleString(row, "name"),
				AllianceId = settings.SettingsReader.getPossibleString(row, "a_id")
			};
			// item and info are declared inside the loop body, so each row's handler opens the
			// card for its own player.
			NGUIUtils.setClick(item, () => UI.PlayerCardController.Create(item, info, UI.PlayerCardController.AnchorPosition.Right, UI.PlayerCardController.ArrowPosition.Left));
			++place;
		}
		UIGrid uiGrid = grid.GetComponent<UIGrid>();
		if (uiGrid != null)
		{
			// The grid is laid out again once all clones are added.
			uiGrid.Reposition();
		}
	}

	private void onTopFailed(int code)
	{
		if (m_closed)
		{
			return;
		}
		Transform empty = UnityUtils.getTransform(gameObject, "Label Empty");
		empty.gameObject.SetActive(true);
		NGUIUtils.setLabel(gameObject, "Label Empty", Localizer.lookup("ui", "leaderboards_empty"));
	}

	private void close()
	{
		if (m_closed)
		{
			return;
		}
		// The flag is set before anything is torn down, so replies that arrive afterwards return
		// early.
		m_closed = true;
		BlurredBackBufferDeferred.Dispose(m_blurredBackground);
		m_blurredBackground = null;
		Destroy(gameObject);
		if (m_onClosed != null)
		{
			m_onClosed();
		}
	}
}
