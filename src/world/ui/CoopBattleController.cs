/*
 * A screen for an alliance cooperative battle. Create loads the UI prefab and attaches this
 * controller. Start clears the layers, hides the HUD and dynamic layer, and pauses rendering, all
 * of which OnDestroy undoes. Start then requests results for the player's alliance and a fixed
 * target id. onFetch parses the reply into one Attack per recorded percentage, sums these into a
 * total score and sizes the wrap content before the rows are filled. The action button closes the
 * screen and loads the scout scene with the combat state set to a coop battle against that target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Json = System.Collections.Generic.Dictionary<string, object>;
using utils;
using units;
using world;

using Object = UnityEngine.Object;
using settings;
using Platform;

namespace world.ui
{
	public class CoopBattleController : MonoBehaviour
	{
		/// <summary>
		/// One result row: a member id and the percentage from a single attack.
		/// </summary>
		class Attack
		{
			public int Id;
			public float Percent;

			public void updateData(Transform trans)
			{
				// The member's name is resolved through the player's alliance roster each time the
				// row is drawn.
				string name = world.alliance.Alliance.PlayerAlliance.Members.memberName(Id);
				NGUIUtils.setLabel(trans.gameObject, "Title", name);
				NGUIUtils.setLabel(trans.gameObject, "Number", Localizer.lookup("ui", "genericPercent", Localizer.sub("value", Percent.ToString())));
			}
		}
		
		private List<Attack> m_attacks;
		private sw_UIWrapContent m_wrapContent;
		private UITable m_table;
		private GameObject m_scrollView;

		private float m_totalScore;
		private int m_target;

		public static void Create()
		{
			GameObject obj = NGUIUtils.Create("UI/Game/CoopBattle", 1);
			CoopBattleController ctrl = obj.AddComponent<CoopBattleController>();
		}

		protected void Awake()
		{
			m_attacks = new List<Attack>();
		}

		protected void Start()
		{
			UIWidget widget = base.gameObject.GetComponent<UIWidget>();
			widget.SetAnchor(NGUIUtils.UiCam.transform);

			Engine.LayerManager.Current.removeAll();
			NGUIUtils.HUD.SetActive(false);
			UnityUtils.pauseRendering(true);
			NGUIUtils.DynamicLayer.SetActive(false);
			NGUIUtils.setClick(base.gameObject, "Button Close", onClose);
			NGUIUtils.setClick(base.gameObject, "Button Action", onAction);

			Transform t = UnityUtils.getTransform(base.gameObject, "Button Action");
			NGUIUtils.setLabel(t.gameObject, "Label", Localizer.lookup("ui", "Attack", null));

			m_target = 1181;

			// Found by name across the whole scene, so whichever object named Scroll View is found
			// is used.
			m_scrollView = GameObject.Find("Scroll View");
			m_table = m_scrollView.GetComponentInChildren<UITable>();
			m_wrapContent = m_table.GetComponentInChildren<sw_UIWrapContent>();

			m_wrapContent.OnUpdateItem += onUpdateItem;
			m_wrapContent.enabled = true;

			updateStats();
		}

		protected void OnDestroy()
		{
			UnityUtils.pauseRendering(false);
			if(NGUIUtils.DynamicLayer != null)
				NGUIUtils.DynamicLayer.SetActive(true);
			if(NGUIUtils.HUD != null)
				NGUIUtils.HUD.SetActive(true);
			WorldDispatcher.setStartingLayer();
		}

		protected void Update()
		{
			
		}

		private void onClose()
		{
			Destroy(base.gameObject);
		}

		private void onAction()
		{
			onClose();
			combat.CombatState.TargetUserId = m_target;
			combat.CombatState.Type = combat.CombatState.EType.Coop_Battle;
			LoadSceneInstance.LoadScene(LoadSceneInstance.ESceneType.Scout);
		}
		
		private void updateStats()
		{
			// The list and the score are both reset, so a refetch does not add to earlier results.
			m_attacks = new List<Attack>();
			m_totalScore = 0f;
			UI.Spinner.Create();
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			net.ResponsePromise promise = rpc.CoopBattle.fetch(player.Alliance, m_target);
			promise.onSuccess += onFetch;
		}

		private void onFetch(object objData)
		{
			UI.Spinner.Destroy();
			Json json = objData as Json;
			// The expected shape has data.p mapping each member id key to a list of percentages.
			// For example, member key 7 with values 12.5 and 30 yields two rows and a total of
			// 42.5.
			if(json.ContainsKey("data"))
			{
				json = json["data"] as Json;
				if(json != null&& json.ContainsKey("p"))
				{
					Json bracket = json["p"] as Json;
					foreach(KeyValuePair<string, object> kv in bracket)
					{
						List<object> attacks = kv.Value as List<object>;
						foreach(object obj in attacks)
						{
							Attack att = new Attack();
							att.Id = int.Parse(kv.Key.ToString());
							att.Percent = float.Parse(obj.ToString());
							m_attacks.Add(att);
							m_totalScore += att.Percent;
						}
					}
				}
			}

			// Child rows beyond the result count are hidden. With three results and five children,
			// rows 0 to 2 stay active. The index range then runs from -(count - 1) to 0, but never
			// narrower than -1 to 0: three results give -2 to 0, and zero results give -1 to 0.
			m_wrapContent.cullContent = false;
			int numResults = m_attacks.Count;
			for(int i = 0; i < m_table.transform.childCount; i++)
				m_table.transform.GetChild(i).gameObject.SetActive(i < numResults);
			if(m_table.transform.childCount > 0)
			{
				m_wrapContent.minIndex = -Mathf.Max(1, numResults - 1);
				m_wrapContent.maxIndex = 0;
			}

			updateScreen();
		}

		private void updateScreen()
		{
			m_wrapContent.PopulateChildren(m_table.transform);
			// The score is the plain sum of every attack's percentage, so it can exceed 100.
			NGUIUtils.setLabel(base.gameObject, "Subheading", "Score: " + Localizer.lookup("ui", "genericPercent", Localizer.sub("value", m_totalScore.ToString())));
		}

		private void onUpdateItem(Transform item, int panelIndex, int logicalIndex)
		{
			// Called by the wrap content for each row it positions. A logical index past the list
			// hides the row; with three attacks, index 3 is hidden.
			if(logicalIndex > m_attacks.Count - 1)
			{
				item.gameObject.SetActive(false);
				return;
			}
			item.gameObject.SetActive(true);
			Attack att = m_attacks[logicalIndex];
			att.updateData(item);
		}
	}
}
