/*
 * Builds a context menu next to a map sector, or centred on screen when no sector is given. A
 * static factory spawns the prefab and attaches this component. Callers fill the public fields
 * after it returns and before Start runs, because Awake has already reset the lists by then. Start
 * turns those fields into rows of a UITable by copying template children and placing them with a
 * running sibling index, so the order of steps in Start sets the on-screen order. A button press
 * runs its OnButton delegate and then destroys the menu, and the dispatcher's selection-ended
 * event also destroys it. Delayed ProcessManager callbacks finish the setup: mask activation, icon
 * reveal after 0.25 s, and a reward-arrow refresh that repeats until OnDestroy sets m_isDestroyed.
 */
using UnityEngine;
using Engine;
using world;
using System;
using UI;
using System.Collections.Generic;
using settings;
using utils;

namespace metaMap
{
	public class SectorOptions : MonoBehaviour
	{
		/// <summary>
		/// Used as the ±150 horizontal table padding in setPosition and also as the uniform scale
		/// of legacy reward models.
		/// </summary>
		private const float OFFSET_FROM_SECTOR = 150f;

        /// <summary>
        /// One entry per button slot, three after Awake. Each array is indexed by resource id, and
        /// its nonzero entries become cost labels; null means the button has no resource cost.
        /// </summary>
        public List<int[]> ButtonCosts;
        /// <summary>
        /// A nonzero value adds a battle-point requirement, shown in cost slot 1, and makes the
        /// button count as a purchase row in numCosts.
        /// </summary>
        public List<int> ButtonXP;
        /// <summary>
        /// Every non-null entry produces a button row. An empty string still produces one, and
        /// setupButton then recentres the cost display to fill the missing text.
        /// </summary>
        public List<string> ButtonLabels;
        /// <summary>
        /// Stat rows are created for the non-null count of StatValues, and rows are then read by
        /// position from StatValues and StatIcons. StatIcons therefore needs at least as many
        /// entries as there are rows.
        /// </summary>
        public List<string> StatValues;
        public List<EIconType> StatIcons;

		/// <summary>
		/// Chooses the icon drawn in a stat row's "Resource" child. None leaves that child's
		/// existing sprite unchanged.
		/// </summary>
		public enum EIconType
		{
			None,
			Plasma,
			Credits,
			Rating,
			BattlePoints,
			Influence,
			Duration,
			Alliance,
		}
		// Event delegates
		public delegate void onClick();
		/// <summary>
		/// Invoked with no null check, so each one must be assigned when its button row exists.
		/// </summary>
		public onClick OnButton1;
		public onClick OnButton2;
		public onClick OnButton3;

		public delegate string OnUpdatableEvent();
		/// <summary>
		/// When set, it also keeps the component enabled, and Update rewrites the body label from
		/// it every 0.5 s even if Body was given.
		/// </summary>
		public OnUpdatableEvent OnBodyText;

        public string Header = String.Empty;
        public string SectorName;
        public string SubHeader;
        public string ButtonHeader;
        public string Body;
        /// <summary>
        /// A non-null Error turns the subheader into a centred error line at the bottom and
        /// suppresses every button, because numCosts and numLabels both become 0.
        /// </summary>
        public string Error;
		public string AllianceInsignia;
		/// <summary>
		/// Passed with the sector id to the reward lookup in createItems.
		/// </summary>
		public int TargetUserId = -1;
        public bool ButtonHeaderDivider;
        public bool RewardsDivider;
        /// <summary>
        /// Compared with the running sibling index while stat rows are placed; when they match, a
        /// rewards header row is inserted at that position. -1 means no header.
        /// </summary>
        public int RewardsIndex = -1;
        /// <summary>
        /// Added after the viewport point has been converted to UI units, so it is in UI pixels.
        /// </summary>
        public Vector3 Offset;

		List<GameObject> m_displayObjects;

        /// <summary>
        /// -1 means there is no sector: the menu is centred, rewards are not looked up, and no
        /// label line is drawn.
        /// </summary>
        private int m_sectorId = -1;
		private GameObject			m_labelLineGameObject;
		private Mesh 				m_labelLineMesh;
		private MeshFilter 			m_labelLineMeshFilter;
		private FadeBehaviour 		m_labelFade;
        /// <summary>
        /// AddComponent runs Awake immediately on an active object, so the lists are already
        /// initialised when this returns. Start runs later, which leaves the caller a window to set
        /// fields.
        /// </summary>
        public static SectorOptions CreateSectorOptions(int sectorId) 
        {
            GameObject prefab = NGUIUtils.Create("UI/Game/SectorContextMenu", NGUIUtils.ENSURE_SINGLETON);
            SectorOptions options = prefab.AddComponent<SectorOptions>();
            options.m_sectorId = sectorId;
            if (MetaMapDispatcher.Instance.OnSectorOptions != null)
            {
                MetaMapDispatcher.Instance.OnSectorOptions();
            }
            return options;
        }

		/// <summary>
		/// Runs 0.01 s after Start through a ProcessManager callback and shows the side masks that
		/// Awake hid.
		/// </summary>
		void setLayers(object data)
		{
			Transform left = UnityUtils.getTransform(gameObject, "MaskLeft");
			Transform right = UnityUtils.getTransform(gameObject, "MaskRight");
			if (left != null) left.gameObject.SetActive(true);
			if (right != null) right.gameObject.SetActive(true);
			if (ShouldIHackTheLayer) {
				UnityUtils.SetLayer(gameObject, NGUIUtils.LAYER_NAVIGATION_UI);
			}
		}

		/// <summary>
		/// Subclasses can return false to keep the prefab's own layer instead of the navigation UI
		/// layer.
		/// </summary>
		protected virtual bool ShouldIHackTheLayer 
		{ 
			get 
			{
				return true; 
			} 
		}

		/// <summary>
		/// Only the plasma and cash resource ids map to an icon; every other id gives None.
		/// </summary>
		public static EIconType getIconFromResourceIndex(int resource)
		{
			switch (resource)
			{
				case world.Player.PLASMA: return EIconType.Plasma;
				case world.Player.CASH: return EIconType.Credits;
			}
			return EIconType.None;
		}

		/// <summary>
		/// Three null/zero slots line up with the three button delegates, so index 0..2 in
		/// ButtonCosts, ButtonXP and ButtonLabels matches OnButton1..3.
		/// </summary>
		protected virtual void Awake()
        {
			ButtonCosts = new List<int[]> { null, null, null };
			ButtonXP = new List<int> { 0, 0, 0 };
			ButtonLabels = new List<string> { null, null, null };
			StatValues = new List<string>();
			StatIcons = new List<EIconType>();
			Offset = Vector3.zero;

			Transform left = UnityUtils.getTransform(gameObject, "MaskLeft");
			Transform right = UnityUtils.getTransform(gameObject, "MaskRight");
			if (left != null) left.gameObject.SetActive(false);
			if (right != null) right.gameObject.SetActive(false);
		}

		private void Start()
		{
			// Ending the map selection closes the menu; OnDestroy unsubscribes.
			if (MetaMapDispatcher.Instance != null) MetaMapDispatcher.Instance.OnSelectedEnded += onSelectedEnded;
			ProcessManager.instance.addCallback(0.01f, setLayers, null);
			// The running sibling position in the table; each placed row takes the current value
			// and advances it. The header occupies position 0.
			int index = 0;
			Transform panel = UnityUtils.getTransform(gameObject, "Header");
			NGUIUtils.setLabel(panel.gameObject, "Label Sector", SectorName);
			NGUIUtils.setLabel(panel.gameObject, "Label Name", Header);
			index++;

			Transform subheader = UnityUtils.getTransform(gameObject, "Subheader");
			// With an error the subheader is left untouched here; it is relabelled as the error
			// line further down.
			if (Error != null)
			{
			}
			else if (SubHeader != null)
			{
				NGUIUtils.setLabel(subheader.gameObject, "Label", SubHeader);
                subheader.SetSiblingIndex(index++);
			}
			else
			{
				subheader.gameObject.SetActive(false);
			}

            panel = UnityUtils.getTransform(gameObject, "Body");
            if (Body != null)
            {
				NGUIUtils.setLabel(panel.gameObject, "Label", Body);
				// The body keeps its prefab position, but the index still advances so later rows
				// are placed after it.
				index++;
            }
            else if (OnBodyText != null)
            {
				NGUIUtils.setLabel(panel.gameObject, "Label", OnBodyText());
				index++;
            }
            else 
            {
                panel.gameObject.SetActive(false);
            }

			List<Transform> statRows = new List<Transform>
            {
                UnityUtils.getTransform(gameObject, "Stat")
            };

            // The single "Stat" template is trimmed or copied to match the count. With zero values
            // the template itself is destroyed, and no stat rows remain.
            int desiredStatRows = countLabels(StatValues);
            while (statRows.Count > desiredStatRows)
            {
                DestroyImmediate(statRows[statRows.Count-1].gameObject);
                statRows.RemoveAt(statRows.Count-1);
            }
            while (statRows.Count < desiredStatRows)
            {
                GameObject row = UnityUtils.copy(statRows[0].gameObject);
                statRows.Add(row.transform);
            }
			foreach (Transform row in statRows)
			{
                // Example: header 0, subheader 1, body 2, so the index is 3; with RewardsIndex 3
                // the rewards header takes position 3 and the first stat row moves to 4.
                if (RewardsIndex == index)
                {
                    // The subheader serves as the row template and may be inactive, which is why
                    // the copy is activated explicitly.
                    GameObject rewardsHeaderRow = UnityUtils.copy(subheader.gameObject);
                    rewardsHeaderRow.SetActive(true);
                    align(rewardsHeaderRow, NGUIText.Alignment.Left);
                    NGUIUtils.setLabel(rewardsHeaderRow, "Label", Localizer.lookup("meta", "sectorEnemyRewards"));
                    rewardsHeaderRow.transform.SetSiblingIndex(index++);
                    if (RewardsDivider)
                    {
                        addDivider(rewardsHeaderRow);
                    }
                }
                row.SetSiblingIndex(index++);
			}
			if (ButtonHeader != null)
			{
				GameObject buttonHeaderRow = UnityUtils.copy(subheader.gameObject);
				buttonHeaderRow.gameObject.SetActive(true);
				align(buttonHeaderRow, NGUIText.Alignment.Left);
				NGUIUtils.setLabel(buttonHeaderRow.gameObject, "Label", ButtonHeader);
				buttonHeaderRow.transform.SetSiblingIndex(index++);
				if (ButtonHeaderDivider)
				{
					addDivider(buttonHeaderRow);
				}
			}
			if (Error != null)
			{
				NGUIUtils.setLabel(subheader.gameObject, "Label", Error, TextUtils.INVALID_COLOR);
				align(subheader.gameObject, NGUIText.Alignment.Center);
				// Moving the error row to the last child keeps it below every other row, including
				// those placed afterwards.
				subheader.transform.SetSiblingIndex(subheader.transform.parent.childCount-1);
				addDivider(subheader.gameObject);
			}

            // Slot 0 is the single-cost purchase template and slot 1 the plain label template;
            // cost copies are appended after them.
            List<Transform> buttonRows = new List<Transform>
            {
                UnityUtils.getTransform(gameObject, "ButtonPurchase"),
                UnityUtils.getTransform(gameObject, "Button")
            };
			Transform buttonPanel = UnityUtils.getTransform(gameObject, "ButtonPurchase2");
            int buttonRowsWithContent = 0;
            // The number of purchase-style rows needed.
            int totalVariableButtonRows = numCosts();
			if (totalVariableButtonRows == 0)
			{
				// No buttons with a cost, delete the resource row
				DestroyImmediate(buttonPanel.gameObject);
                DestroyImmediate(buttonRows[0].gameObject);
				buttonRows[0] = null;
			}
			else
			{
				buttonRowsWithContent = 1;
                // The template counts as the first purchase row, so only total-1 copies are made.
                for (; buttonRowsWithContent < totalVariableButtonRows; ++buttonRowsWithContent)
				{
					GameObject row = UnityUtils.copy(buttonRows[0].gameObject);
					buttonRows.Add(row.transform);
				}
				// Slot 0 is swapped for ButtonPurchase2 when the first button pays in more than
				// one resource. The unused purchase template is destroyed either way.
				int numResources = CostUtils.numCosts(ButtonCosts[0]);
				if (numResources > 1)
				{
					// Multiple resource costs at top, use the second purchase template instead
					DestroyImmediate(buttonRows[0].gameObject);
					buttonRows[0] = buttonPanel;
				}
				else
				{
					// Single resource cost at top
					DestroyImmediate(buttonPanel.gameObject);
				}
			}
			// Example: labels {"Buy","Cancel",null} with a cost only on slot 0 give numLabels 2,
			// one variable row and desired 1, so there are no copies and the rows are [purchase,
			// label]. With no costs and two labels, slot 0 becomes null, one label copy is made,
			// and after removing the null the rows are [label, copy].
			int numLabels = (Error == null) ? countLabels(ButtonLabels) : 0;
            int desiredButtonRows = numLabels - totalVariableButtonRows;
			// Starts at 1 because the template itself serves as the first label row.
			for (int i=1; i<desiredButtonRows; i++)
			{
				// Copy the label template the desired number of times
				GameObject row = UnityUtils.copy(buttonRows[1].gameObject);
				buttonRows.Add(row.transform);
			}
			if (desiredButtonRows <= 0)
			{
				// No labels, delete the label template
				DestroyImmediate(buttonRows[1].gameObject);
                buttonRows.RemoveAt(1);
			}
            if (buttonRows[0] == null)
            {
                buttonRows.RemoveAt(0);
            }

            panel = UnityUtils.getTransform(gameObject, "Table");
			UITable table = panel.GetComponent<UITable>();
            setPosition(table);

            // Rewards are created before the arrows are evaluated, because their count decides
            // whether arrows appear.
            int rewardsCount = createItems();

			m_arrowLeft = UnityUtils.getTransform(gameObject, "Arrow Left");
			m_arrowRight = UnityUtils.getTransform(gameObject, "Arrow Right");
			// The refresh call schedules itself, and the arrows are then hidden at once. They
			// reappear only when the first repeat, 0.25 s later, reads the scroll constraint.
			if (m_arrowLeft != null)
			{
				if (rewardsCount > 1)
				{
					updateRewardArrows(null);
				}
				m_arrowLeft.gameObject.SetActive(false);
				m_arrowRight.gameObject.SetActive(false);
			}

			// Button i takes row i, so its delegate, label and cost slots all share the same
			// index.
			for (int i=0; i<numLabels; i++)
			{
                setupButton(i, buttonRows[i].gameObject);
			}

            addStats(statRows);

			if (numLabels > 0)
			{
				NGUIUtils.setClick(buttonRows[0].gameObject, onButton1);
			}
			if (numLabels > 1)
			{
				NGUIUtils.setClick(buttonRows[1].gameObject, onButton2);
			}
			if (numLabels > 2)
			{
				NGUIUtils.setClick(buttonRows[2].gameObject, onButton3);
			}

            // Tween delays are assigned before the table repositions, so each visible child
            // animates with its stagger.
            setTweens(panel);

  			table.Reposition();
      		NGUITools.UpdateWidgetCollider(panel.gameObject);

			BoxCollider collider = panel.gameObject.GetComponent<BoxCollider>();
			panel = UnityUtils.getTransform(gameObject, "Sprite Panel");
			UIWidget sprite = panel.GetComponent<UIWidget>();
			// The background sprite keeps its width and takes the table collider's height plus 20,
			// centred on the collider.
			sprite.SetDimensions((int)(sprite.localSize.x), (int)(collider.size.y+20));
			sprite.transform.localPosition = collider.center;

			// for some reason the spritePanal in the prefab has an offset that needs to get resynced
			panel.gameObject.SetActive(false);
			panel.gameObject.SetActive(true);
			
			// A label line needs a sector object to point at.
			if (m_sectorId >= 0)
			{
				CreateLabelLine();
			}

			// Update calls OnBodyText without a null check, so the component is enabled only when
			// the delegate exists.
			if (OnBodyText != null) 
			{
				enabled = true; 
			} 
			else 
			{
				enabled = false;
			}
		}

		/// <summary>
		/// Returning false greys out that button's UIButton; it keeps its label and costs.
		/// </summary>
		protected virtual bool validateButton(int buttonIndex)
		{
			return true;
		}

		private void addDivider(GameObject parent)
		{
			Transform divider = UnityUtils.getTransform(parent, "Divider");
			divider.gameObject.SetActive(true);
		}

		private void align(GameObject trans, NGUIText.Alignment alignment)
		{
			UILabel label = trans.GetComponentInChildren<UILabel>();
			label.alignment = alignment;
		}

		/// <summary>
		/// Set in OnDestroy so the self-rescheduling arrow callback stops after the menu is gone.
		/// </summary>
		bool m_isDestroyed;

		/// <summary>
		/// Also destroys the separately created label line, which is not a child of this object.
		/// </summary>
		protected virtual void OnDestroy()
		{
			m_isDestroyed = true;

			Destroy(m_labelLineGameObject);
			if (MetaMapDispatcher.Instance != null)
			{
				MetaMapDispatcher.Instance.OnSelectedEnded -= onSelectedEnded;
				MetaMapDispatcher.Instance.OnPan -= CreateLabelLine;
				MetaMapDispatcher.Instance.OnZoom -= CreateLabelLine;
			}

			m_displayObjects = null;

			OnBodyText = null;
		}

		float m_updateTimeout;
		sw_UIScrollView m_scrollView;
		Transform m_arrowLeft;
		Transform m_arrowRight;

		/// <summary>
		/// m_updateTimeout starts at 0, so the first frame refreshes the body text at once and
		/// later refreshes follow every 0.5 s.
		/// </summary>
		private void Update()
		{
			float interval = Time.deltaTime;
			m_updateTimeout -= interval;
			if (m_updateTimeout < 0)
			{
				m_updateTimeout = 0.5f;
                Transform panel = UnityUtils.getTransform(gameObject, "Body");
				NGUIUtils.setLabel(panel.gameObject, "Label", OnBodyText());
			}
		}

		/// <summary>
		/// Hides the left arrow when the scroll view is at its left limit and the right arrow when
		/// it is at its right limit, then re-runs every 0.25 s until m_isDestroyed is set.
		/// </summary>
		protected void updateRewardArrows(object data)
		{
			if (m_isDestroyed) return;

			sw_UIScrollView.HorizontalScrollConstraint constraint = m_scrollView.getHorizontalScrollConstraint();
			m_arrowLeft.gameObject.SetActive(constraint != sw_UIScrollView.HorizontalScrollConstraint.Left);
			m_arrowRight.gameObject.SetActive(constraint != sw_UIScrollView.HorizontalScrollConstraint.Right);
			ProcessManager.instance.addCallback(0.25f, updateRewardArrows, null);
		}

		/// <summary>
		/// Fills the reward scroll view with one display model per reward and returns the reward
		/// count. With no sector or no rewards, the whole "Component" block is hidden and 0 is
		/// returned.
		/// </summary>
		protected virtual int createItems()
		{
			Transform component = UnityUtils.getTransform(gameObject, "Component");
			Transform panel = UnityUtils.getTransform(component.gameObject, "Scroll View");
			m_displayObjects = new List<GameObject>();

            List<settings.MetaMap.Reward> rewards = m_sectorId >= 0 ? (settings.MetaMap.getAllRewards(m_sectorId, TargetUserId)): null;
			if (rewards != null && rewards.Count > 0)
			{
                panel.gameObject.SetActive(true);
				Transform table = UnityUtils.getTransform(panel.gameObject, "Table");
                // The first child is the template, and copies are made until there is at least one
                // child per reward.
                while (table.childCount < rewards.Count)
                {
                    UnityUtils.copy(table.GetChild(0).gameObject);
                }

                int index = 0;
                float modelScale = 1f;
				foreach (settings.MetaMap.Reward reward in rewards)
                {
                    // The index advances even for skipped rewards, so each reward keeps its own
                    // table slot.
                    Transform child = table.GetChild(index++);
                    GameObject go;
                    // check if it is a component template, if so use the correct template parameters
                    if (ComponentTemplate.ComponentTemplates.ContainsKey(reward.Item)) 
                    {
                        ComponentTemplate componentTemplate = ComponentTemplate.ComponentTemplates[reward.Item];
                        NGUIUtils.setColoredLabel(child.gameObject, "Label Name", componentTemplate.Name);
                        go = UnityUtils.createDisplayObject(child, componentTemplate.getModelTemplate(), componentTemplate.DisplayScale * modelScale);
                        go.transform.position = Vector3.zero;
                        // Weapons get their own pose and offset; every other component type shares
                        // one default pose.
                        if (componentTemplate.Type == "Weapon")
                        {
                            go.transform.localPosition = new Vector3(-30, 10, -30);
                            go.transform.localRotation = Quaternion.Euler(10, 120, 0);
                        }
                        else
                        {
                            go.transform.localPosition = new Vector3(0, 20, -30);
                            go.transform.localRotation = Quaternion.Euler(0, 135, -15);
                        }
                        componentTemplate.modifyModel(go);
                    }
                    // check if it is an object template, create a nice display
                    else if (ObjectTemplate.Templates.ContainsKey(reward.Item))
                    {
                        ObjectTemplate objectTemplate = ObjectTemplate.Templates[reward.Item];
                        // Example: an object reward with Count 3 is labelled "Name x3"; a count of
                        // 1 shows the bare name.
                        if (reward.Count > 1)
                        {
                            NGUIUtils.setColoredLabel(child.gameObject, "Label Name", objectTemplate.Name + " x" + reward.Count);
                        }    
                        else
                        {
                            NGUIUtils.setColoredLabel(child.gameObject, "Label Name", objectTemplate.Name);
                        }
                        go = UnityUtils.createDisplayObject(child, objectTemplate.getModelTemplate(), objectTemplate.DisplayScale * modelScale);
                        go.transform.position = Vector3.zero;
                        go.transform.localPosition = new Vector3(0, 20, -30);
                        go.transform.localRotation = Quaternion.identity;
                    }
                    else if (MechTemplate.Templates.ContainsKey(reward.Item))
                    {
                        // Mech rewards get no model, and their slot keeps whatever the template
                        // child already shows.
                        continue;
                    }
					// legacy compatibility
					else
					{
						// Used when the item is in none of the template tables; the model is
						// scaled by 150 and drawn at render queue 3020.
						UnityEngine.Object template = TemplateCache.getTemplate(reward.Item);
						go = (GameObject)Instantiate(template);
						go.transform.parent = child;
						go.transform.position = Vector3.zero;
						go.transform.localPosition = new Vector3(0, 10, -20);
						go.transform.localRotation = Quaternion.Euler(0, 90, 0);
						go.transform.localScale = Vector3.one * OFFSET_FROM_SECTOR;
						UnityUtils.SetRenderQueue(go, 3020, false);
					}
                    m_displayObjects.Add(go);
                }

                UITable uiTable = table.GetComponent<UITable>();
                uiTable.Reposition();
                UICenterOnChild uiCenterOnChild = table.GetComponentInChildren<UICenterOnChild>();
                uiCenterOnChild.Recenter();
				m_scrollView = panel.GetComponent<sw_UIScrollView>();
			}
			else
			{
				component.gameObject.SetActive(false);
			}

			// The count includes skipped mech rewards, so it can exceed the number of created
			// models.
			return (rewards != null) ? rewards.Count : 0;
		}

        /// <summary>
        /// Virtual so subclasses can format a stat row differently; c1 is the row's position.
        /// </summary>
        protected virtual void setStat(GameObject row, int c1)
        {
            NGUIUtils.setLabel(row, "Label", StatValues[c1]);
        }
		/// <summary>
		/// After the icon is set, the resource child is hidden and re-shown 0.25 s later by
		/// activateIcon.
		/// </summary>
		private void addStats(List<Transform> stats)
        {
            for (int i = 0; i < stats.Count; ++i)
            {
                setStat(stats[i].gameObject, i);

                Transform resource = UnityUtils.getTransform(stats[i].gameObject, "Resource");
                if (resource != null)
                {
					switch (StatIcons[i])
					{
						case EIconType.Plasma:
							UnityUtils.setButtonResourceIcon(resource.gameObject, Player.PLASMA);
							break;
						case EIconType.Credits:
							UnityUtils.setButtonResourceIcon(resource.gameObject, Player.CASH);
							break;
						case EIconType.Rating:
							UnityUtils.setButtonResourceIcon(resource.gameObject, Player.RATING);
					        // Rating icons are 3D, and their "Icon3D" child is scaled up to 65 to
					        // match the other icons.
					        Transform icon = UnityUtils.getTransform(resource.gameObject, "Icon3D");
					        icon.localScale = Vector3.one * 65;
							break;
						case EIconType.BattlePoints:
							UnityUtils.setButtonResourceIcon(resource.gameObject, Player.BATTLEPOINTS);
							break;
						case EIconType.Influence:
							UnityUtils.setButtonResourceIcon(resource.gameObject, Player.INFLUENCE);
							break;
			            case EIconType.Duration:
			            {
					        UISprite sprite = resource.GetComponent<UISprite>();
					        sprite.spriteName = "ic_Timer";
							break;
						}
						case EIconType.Alliance:
			            {
					        UISprite sprite = resource.GetComponent<UISprite>();
							// The sprite is cleared so that only the alliance badge built from
							// AllianceInsignia shows.
							sprite.spriteName = null;
							UI.AllianceBadge.CreateOnSprite(resource.gameObject, this.AllianceInsignia, false);
							break;
						}
					}

					// We want to give enough time for atlases to refresh. 
					// Way, way, way too much testing to settle on 0.25
					resource.gameObject.SetActive(false);
					ProcessManager.instance.addCallback(0.25f, activateIcon, resource.gameObject);
                }
            }
        }

		/// <summary>
		/// Callback target for the delayed icon reveal. It ignores data that is not a GameObject,
		/// and an already destroyed object compares equal to null.
		/// </summary>
		private void activateIcon(object data)
		{     
			GameObject go = data as GameObject;
			if (go != null)
			{
				go.SetActive(true);
			}
		}

		/// <summary>
		/// Chooses the side and pivot from where the sector appears on screen, then converts the
		/// viewport point to UI coordinates. With no sector the point is (0.5,0.5), which falls on
		/// the right-side branch, so the pivot becomes TopRight.
		/// </summary>
		private void setPosition(UITable uiTable)
        {
            bool left = false;
            bool right = false;
            bool center = false;
            bool bottom = false;
			Vector3 viewpoint;
			if (m_sectorId >= 0)
			{
				GameObject pill = MetaMapManager.Instance.sectorObject(m_sectorId);
				viewpoint = Camera.main.WorldToViewportPoint(pill.transform.position);
			}
			else
			{
				center = true;
				viewpoint = new Vector3(0.5f, 0.5f);
			}

            // A sector on the left half of the screen gets +150 padding; one on the right half
            // gets -150.
            if (viewpoint.x < 0.5f)
            {
                left = true;
				uiTable.padding.x = OFFSET_FROM_SECTOR;
            }
            else
            {
                right = true;
				uiTable.padding.x = -OFFSET_FROM_SECTOR;
            }

            // x is kept inside 10%–90% of the screen, and the menu is always centred vertically.
            viewpoint.x = Mathf.Clamp(viewpoint.x, 0.1f, 0.9f);
            viewpoint.y = 0.5f;

            if (center)
            {
                if (left)
                {
                    uiTable.pivot = UIWidget.Pivot.TopLeft;
                }
                else if (right)
                {
                    uiTable.pivot = UIWidget.Pivot.TopRight;
                }
                else
                {
                    uiTable.pivot = UIWidget.Pivot.Top;
                }
            }
            else
            {
                if (bottom)
                {
                    if (left)
                    {
                        uiTable.pivot = UIWidget.Pivot.BottomLeft;
                    }
                    else if (right)
                    {
                        uiTable.pivot = UIWidget.Pivot.BottomRight;
                    }
                    else
                    {
                        uiTable.pivot = UIWidget.Pivot.Bottom;
                    }
                }
                else if (left)
                {
                    uiTable.pivot = UIWidget.Pivot.Left;
                }
                else if (right)
                {
                    uiTable.pivot = UIWidget.Pivot.Right;
                }
            }

            // 768 is the UI height. Example: aspect 16/9 gives a width of 1365.33, so viewport x
            // 0.25 becomes 341.33-682.67 = -341.33 and y 0.5 becomes 0, before Offset is added.
            float f = 768f;
            float f2 = f * NGUIUtils.UiCam.aspect;
            viewpoint.x *= f2;
            f2 *= .5f;
            viewpoint.x -= f2;
            viewpoint.y *= f;
            f *= .5f;
            viewpoint.y -= f;
			viewpoint += Offset;
            gameObject.transform.localPosition = viewpoint;
        }

        /// <summary>
        /// Counts purchase-style rows: one per non-null cost array with at least one nonzero cost,
        /// plus one per nonzero XP entry. An error forces 0.
        /// </summary>
        private int numCosts()
        {
            if (Error != null) return 0;
            int count = 0;
            foreach (int[] costs in ButtonCosts)
            {
                if (costs != null && CostUtils.numCosts(costs) > 0)
                {
                    ++count;
                }
            }
            foreach (int points in ButtonXP)
            {
                if (points != 0)
                {
                    ++count;
                }
            }
            return count;
        }
        /// <summary>
        /// Empty strings count; only nulls are skipped.
        /// </summary>
        private int countLabels(List<string> list)
        {
            int result = 0;
            foreach (string s in list)
            {
                if (s != null) ++result;
            }
            return result;
        }

		private void onSelectedEnded()
		{
			close();
		}

		/// <summary>
		/// The hook runs first, then the caller's delegate, and then the menu is destroyed.
		/// </summary>
		private void onButton1()
		{
            buttonPressed();
			OnButton1();
			close();
		}

		private void onButton2()
		{
            buttonPressed();
			OnButton2();
			close();
		}

		private void onButton3()
		{
            buttonPressed();
			OnButton3();
			close();
		}
        /// <summary>
        /// Unity destroys the object at the end of the frame, and OnDestroy then unsubscribes and
        /// stops the callbacks.
        /// </summary>
        private void close()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// Slot numbers in "Label Cost N" and "Resource N" are filled in order, skipping zero
        /// costs. Example: costs {0,50,0,20} put resource 1 × 50 in slot 1 and resource 3 × 20 in
        /// slot 2.
        /// </summary>
        private void setupButton(int index, GameObject button)
        {
			button.name = "Button " + (index+1);
			NGUIUtils.setLabel(button, "Label", ButtonLabels[index]);
			world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
            if (ButtonCosts[index] != null)
            {
                // An empty label gives its space to the costs: a single cost is centred on the
                // button, and multiple costs move their table up 14.
                if (ButtonLabels[index] == string.Empty)
                {
                    int numResources = CostUtils.numCosts(ButtonCosts[index]);
                    if (numResources <= 1)
                    {
                        Transform label = UnityUtils.getTransform(button, "Label Cost 1");
                        label.localPosition = Vector3.zero;
                    }
                    else
                    {
                        Transform trans = UnityUtils.getTransform(button, "Table");
                        trans.localPosition += Vector3.up * 14;
                    }
                }
                int c1 = 1;
                for (int i = 0; i < ButtonCosts[index].Length; ++i)
                {
                    if (0 != ButtonCosts[index][i])
                    {
                        // The amount is drawn white when the home player has enough of that
                        // resource and in INVALID_COLOR otherwise.
                        bool isEnough = player.getResource(i) >= ButtonCosts[index][i];
                        NGUIUtils.setLabel(button, "Label Cost " + c1, TextUtils.getResourceString(i, ButtonCosts[index][i]), 
                                    isEnough ? Color.white : TextUtils.INVALID_COLOR);
                        Transform resource = UnityUtils.getTransform(button, "Resource " + c1);
                        UnityUtils.setButtonResourceIcon(resource.gameObject, i);

						// We want to give enough time for atlases to refresh. 
						// Way, way, way too much testing to settle on 0.25
						resource.gameObject.SetActive(false);
						ProcessManager.instance.addCallback(0.25f, activateIcon, resource.gameObject);

                        ++c1;
                    }
                }
            }
            // XP always writes to slot 1 and is compared against the player's tier points.
            if (0 != ButtonXP[index])
            {
                bool isEnough = player.Tier.Points >= ButtonXP[index];
                NGUIUtils.setLabel(button, "Label Cost 1", TextUtils.getResourceString(-1, ButtonXP[index]), 
                            isEnough ? Color.white : TextUtils.INVALID_COLOR);
                Transform resource = UnityUtils.getTransform(button, "Resource 1");
                UnityUtils.setButtonResourceIcon(resource.gameObject, world.Player.BATTLEPOINTS);

				// We want to give enough time for atlases to refresh. 
				// Way, way, way too much testing to settle on 0.25
				resource.gameObject.SetActive(false);
				ProcessManager.instance.addCallback(0.25f, activateIcon, resource.gameObject);
			}
			if (!validateButton(index))
			{
				UIButton uiButton = button.GetComponent<UIButton>();
				uiButton.isEnabled = false;
			}
        }

        /// <summary>
        /// Each direct child of the table gets a tween delay starting at 0.25 s, with the steps
        /// spread over 0.2 s. Example: 5 children get 0.25, 0.29, 0.33, 0.37 and 0.41.
        /// </summary>
        private void setTweens(Transform root)
        {
            float delay = 0.25f;
            float step = root.childCount;
            step = 0.2f / step;
            foreach (Transform child in root)
            {
                UITweener[] tweens = child.GetComponents<UITweener>();
                foreach (UITweener tween in tweens)
                {
                    tween.delay = delay;
                    tween.enabled = true;
                }
                // GetComponentsInChildren includes the child itself, so its own tweens are given
                // the same delay again.
                tweens = child.GetComponentsInChildren<UITweener>(true);
                foreach (UITweener tween in tweens)
                {
                    tween.delay = delay;
                    tween.enabled = true;
                }
                delay += step;
            }
        }

		/// <summary>
		/// Draws a fading screen-space line from the sector to the menu's two anchor points, using
		/// a new mesh object that OnDestroy removes.
		/// </summary>
		private void CreateLabelLine()
		{
			Vector3 A = utils.UnityUtils.getTransform(gameObject, "AnchorA").transform.position;
			Vector3 B = utils.UnityUtils.getTransform(gameObject, "AnchorB").transform.position;
			// Make A the closest.
			if (Vector3.Distance(gameObject.transform.position, A) > Vector3.Distance(gameObject.transform.position, B))
			{
				Vector3 temp = A;
				A = B;
				B = temp;
			}

			m_labelLineGameObject = NGUIUtils.CreateLabelLine("Meta2/Materials/SchematicLabelLine");
			m_labelLineMeshFilter = m_labelLineGameObject.GetComponent<MeshFilter>();
			m_labelLineMesh = m_labelLineMeshFilter.mesh;

			GameObject sector = MetaMapManager.Instance.sectorObject(m_sectorId);
			Vector3 S = World2Screen(sector.transform.position);
			// The sector position goes through World2Screen, and the anchors are passed as world
			// positions.
			MeshUtils.CreateScreenSpaceLabelLine(16, 0.04f, 0.006125f, S, A, B, ref m_labelLineMesh);

			m_labelLineMeshFilter.mesh = m_labelLineMesh;

			m_labelFade = m_labelLineGameObject.AddComponent<FadeBehaviour>();
			m_labelFade.Speed = 4.0f;
			m_labelFade.Type = FadeBehaviour.FadeType.Fade;
			m_labelFade.FadeIn();
		}

		/// <summary>
		/// Maps a viewport point to the range -1..1 on both axes, scales x by the camera aspect and
		/// drops depth. Example: viewport (0.75,0.5) at aspect 1.5 gives (0.75,0,0).
		/// </summary>
		private Vector3 World2Screen(Vector3 worldPos)
		{
			Vector3 result = Camera.main.WorldToViewportPoint(worldPos);
			result.x = (result.x * 2.0f - 1.0f) * Camera.main.aspect;
			result.y = (result.y * 2.0f - 1.0f);
			result.z = 0;
			return result;
		}
        /// <summary>
        /// Called before the button's delegate; empty here so subclasses can add shared press
        /// handling.
        /// </summary>
        protected virtual void buttonPressed()
        {
        }
	}
}
