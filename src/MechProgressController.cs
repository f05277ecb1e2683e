using System.Collections.Generic;
using UnityEngine;
using settings;
using UI;
using utils;
using world;
using world.ui;

/// <summary>
/// The screen that presents the mech a new command rank makes available. CommandRank is set when
/// the player ranks up; Show then names the mech (the first of an upgrade chain) that needs that
/// rank, once per rank, and Create opens the screen for it. Closing the screen goes on with the
/// home base's starting layers; "Show me" opens the mech bay. Either way the dispatcher hears
/// that the screen was left (OnMechProgressExit).
/// </summary>
public class MechProgressController : MonoBehaviour
{
	private const string SHOWN_PREF = "mechProgressShownRank";

	/// <summary>
	/// The command rank reached in the last rank-up; 0 when there was none.
	/// </summary>
	public static int CommandRank = 0;

	private MechTemplate m_template;
	private GameObject m_blurredBackground;
	private List<GameObject> m_displayObjects = new List<GameObject>();
	private ObjectLocalRotator m_rotator = new ObjectLocalRotator();
	private bool m_closed = false;

	/// <summary>
	/// The id of the mech to present for the rank reached, or null when there is none or it was
	/// presented already.
	/// </summary>
	public static string Show()
	{
		if (CommandRank <= 0 || CommandRank <= PlayerPrefs.GetInt(SHOWN_PREF, 0))
		{
			return null;
		}
		foreach (KeyValuePair<string, MechTemplate> pair in MechTemplate.Templates)
		{
			MechTemplate template = pair.Value;
			if (template.RequiredCommandRank == CommandRank && UpgradeMatrix.getRoot(pair.Key) == pair.Key)
			{
				return pair.Key;
			}
		}
		// Nothing comes with this rank: it counts as presented.
		PlayerPrefs.SetInt(SHOWN_PREF, CommandRank);
		return null;
	}

	public static void Create(string templateId)
	{
		PlayerPrefs.SetInt(SHOWN_PREF, CommandRank);
		GameObject obj = NGUIUtils.Create("UI/Game/MechProgress", NGUIUtils.ANCHOR_WINDOWS);
		MechProgressController controller = obj.AddComponent<MechProgressController>();
		controller.m_template = MechTemplate.Templates[templateId];
		NGUIUtils.setTarget(obj, obj);
	}

	private void Start()
	{
		m_blurredBackground = BlurredBackBufferDeferred.Create(null, Camera.main);
		BlurredBackBufferDeferred blur = m_blurredBackground.GetComponent<BlurredBackBufferDeferred>();
		blur.ExcludeFromBlur(gameObject);
		blur.Parent = transform;
		blur.Depth = 0;

		UnityUtils.convertStrings(gameObject);
		NGUIUtils.setLabel(gameObject, "Label Header", Localizer.lookup("ui", "mechProgress_header"));
		NGUIUtils.setLabel(gameObject, "Label Name", m_template.Name);
		NGUIUtils.setLabel(gameObject, "Label Desc", m_template.Desc);
		NGUIUtils.setClick(gameObject, "Button Close", onClose);
		NGUIUtils.setClick(gameObject, "Button01", onShowMe);

		NGUIUtils.enableItemCamera(true, true);
		Transform panel = UnityUtils.getTransform(gameObject, "Info Panel");
		GameObject display = units.UnitFactory.createDisplayMech(m_template, panel.gameObject, m_template.DisplayScale);
		UnityUtils.SetLayer(display, NGUIUtils.LAYER_WINDOW);
		MechTemplate.updateDisplayObject(m_template, display);
		m_displayObjects.Add(display);
	}

	private void Update()
	{
		m_rotator.update(m_displayObjects);
	}

	private void onClose()
	{
		close();
		WorldDispatcher.setStartingLayer();
	}

	private void onShowMe()
	{
		close();
		if (UIDispatcher.Instance.OnOpenMechbay != null)
		{
			UIDispatcher.Instance.OnOpenMechbay();
		}
	}

	private void close()
	{
		if (m_closed)
		{
			return;
		}
		m_closed = true;
		NGUIUtils.enableItemCamera(true, false);
		if (m_blurredBackground != null)
		{
			BlurredBackBufferDeferred.Dispose(m_blurredBackground);
			m_blurredBackground = null;
		}
		m_displayObjects.Clear();
		Destroy(gameObject);
		if (UIDispatcher.Instance.OnMechProgressExit != null)
		{
			UIDispatcher.Instance.OnMechProgressExit();
		}
	}
}
