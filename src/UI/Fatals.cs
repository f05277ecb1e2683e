/*
 * Shows a fatal error to the player. Each public method passes a header key and a body key to
 * show, which looks both up in the "internal" table, logs them as an error and writes them into
 * one shared screen object. The screen is built on the first call and kept across scene loads. A
 * later fatal call only replaces its two texts, and nothing here removes the screen.
 */
using UnityEngine;
using utils;

namespace UI
{
	/// <summary>
	/// The fatal screens: a message kept over every scene that tells the player why the game cannot
	/// go on. Their texts are in the "internal" strings, which answer before the download.
	/// </summary>
	public class Fatals
	{
		static GameObject m_screen;

		public static void NoNetworkAccess()
		{
			show("fatal_noNetworkHeader", "fatal_noNetwork");
		}

		public static void ClientDisabled()
		{
			show("fatal_clientDisabledHeader", "fatal_clientDisabled");
		}

		public static void InvalidSession()
		{
			show("fatal_invalidSessionHeader", "fatal_invalidSession");
		}

		public static void OldSession()
		{
			show("fatal_oldSessionHeader", "fatal_oldSession");
		}

		public static void UpgradeRequired()
		{
			show("fatal_upgradeRequiredHeader", "fatal_upgradeRequired");
		}

		public static void MaintenanceMode()
		{
			show("fatal_maintenanceHeader", "fatal_maintenance");
		}

		public static void UserBanned()
		{
			show("fatal_userBannedHeader", "fatal_userBanned");
		}

		public static void OutOfSequence()
		{
			show("fatal_outOfSequenceHeader", "fatal_outOfSequence");
		}

		static void show(string header, string body)
		{
			string headerText = Localizer.lookup("internal", header);
			string bodyText = Localizer.lookup("internal", body);
			Debug.LogError("Fatal: " + headerText + ": " + bodyText);

			// Only the first fatal builds the screen. Because DontDestroyOnLoad keeps it, later
			// calls skip this block even after a scene change and overwrite the previous texts.
			if (m_screen == null)
			{
				m_screen = new GameObject("Fatal");
				Object.DontDestroyOnLoad(m_screen);
				addLabel("Label Header");
				addLabel("Label Body");
			}
			// Find looks the labels up by the names given to addLabel. If either side is renamed,
			// Find returns null and this line throws.
			m_screen.transform.Find("Label Header").GetComponent<UILabel>().text = headerText;
			m_screen.transform.Find("Label Body").GetComponent<UILabel>().text = bodyText;
		}

		static void addLabel(string name)
		{
			GameObject label = new GameObject(name);
			label.transform.parent = m_screen.transform;
			label.AddComponent<UILabel>();
		}
	}
}
