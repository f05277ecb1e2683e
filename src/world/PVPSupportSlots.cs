/*
 * Drives the in-match support-power queue strip. PVPSupportSlots fills its Grid with up to
 * CombatState.PowerQueueSize elements, each built by the player's PowersData.createPVPQueueItem.
 * Each element is a PVPQueueElement subclass that shows or hides the Normal, Badge, Timer and
 * Sprite Power children to present an empty, ready, waiting or building state. Update advances the
 * power timers and then each element. UIDispatcher events rebuild the queue when a power starts or
 * is skipped; on completion, the finished element becomes ready and the following waiting one
 * becomes building. Building elements offer a paid skip, and empty ones open info popups or the
 * instant purchase screen.
 */
using System.Collections.Generic;
using UnityEngine;

using settings;
using utils;
using combat;
using Engine;
using UI;
using world.ui;

namespace world
{
	/// <summary>
	/// Base queue slot. It caches the four state children of its parent transform, and subclasses
	/// rely on all four existing.
	/// </summary>
	public class PVPQueueElement
	{
		protected Transform m_parent;
		protected PowerTemplate m_template;
		protected Transform m_normal;
		protected Transform m_badge;
		protected Transform m_timer;
		protected Transform m_power;

		public PVPQueueElement(Transform parent, PowerTemplate template)
		{
			m_template = template;
			m_parent = parent;
			init();
		}

		private void init()
		{
			m_normal = m_parent.gameObject.getTransform("Normal");
			m_badge = m_parent.gameObject.getTransform("Badge");
			m_timer = m_parent.gameObject.getTransform("Timer");
			m_power = m_parent.gameObject.getTransform("Sprite Power");
		}

		public virtual void update(float time)
		{

		}

		/// <summary>
		/// Nulls the cached references. Subclasses unhook their clicks before calling this, because
		/// it clears m_parent.
		/// </summary>
		public virtual void destroy()
		{
			m_normal = null;
			m_badge = null;
			m_timer = null;
			m_power = null;
			m_parent = null;
		}

		#region Getter/Setter Functions
		/// <summary>
		/// -1 means "no power"; subclasses holding a power return their queue id.
		/// </summary>
		public virtual int Id { get { return -1; } }

		public Transform Parent { get { return m_parent; } }

		public PowerTemplate Template { get { return m_template; } }
		#endregion
	}

	public class PVPEmptyQueueElement : PVPQueueElement
	{
		/// <summary>
		/// No template; only the Normal child is shown, and clicking the slot runs
		/// openBribeController.
		/// </summary>
		public PVPEmptyQueueElement(Transform parent) : base(parent, null)
		{
			m_normal.gameObject.SetActive(true);
			m_badge.gameObject.SetActive(false);
			m_timer.gameObject.SetActive(false);
			m_power.gameObject.SetActive(false);

			m_parent.gameObject.setClick(openBribeController, true);
		}

		private void openBribeController()
		{			
			bool canBuy = canBuyPowers();
			// Three cases. If powers cannot be bought and none is building, a popup names the
			// required command rank. If powers can be bought and none is building, an info popup
			// is shown. Only when a power is building does the instant purchase screen open.
			bool waitingForBuild = CombatState.HasPowerBuilding;

			if(!canBuy && !waitingForBuild)
			{
				Dictionary<string, string> paramz = new Dictionary<string, string>();
				paramz.Add("rank", getSupportPowersBuildingRank());
				PopupLayer popup = new PopupLayer(
					Localizer.lookup("ui", "dropship_powers_unavailable_body", paramz),
					PopupLayer.EType.Ok);

				popup.AdditionalCameras = world.ui.mechbay.MechBayController.Instance.additionalCameras();
				popup.Header = Localizer.lookup("ui", "dropship_powers_unavailable_header", paramz);
				popup.Target = m_parent.gameObject;
				popup.Icon = "ic_CommandRank";
				popup.Depth = 50;
				popup.AdditionalCameras.Add(NGUIUtils.UiCam);
				LayerManager.Current.addLayer(popup);
				return;
			} 
			else if(canBuy && !waitingForBuild) 
			{
				PopupLayer popup = new PopupLayer(Localizer.lookup("ui", "dropship_powers_available_body"),
					PopupLayer.EType.Ok);
				popup.AdditionalCameras = world.ui.mechbay.MechBayController.Instance.additionalCameras();
				popup.AdditionalCameras.Add(NGUIUtils.UiCam);
				popup.Header = Localizer.lookup("ui", "dropship_powers_available_header");
				popup.Target = m_parent.gameObject;
				popup.Depth = 50;
				LayerManager.Current.addLayer(popup);
				return;
			}

			InstantSupportPowersController.Create();
		}

		private bool canBuyPowers()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			return utils.UpgradeUtils.CanBuildTemplate(player, "support01");
		}

		private string getSupportPowersBuildingRank()
		{
			var supportPowersBuildingTemplate = ObjectTemplate.getTemplate("support01");
			// Falls back to rank "1" when the support01 template is missing.
			return supportPowersBuildingTemplate != null ? supportPowersBuildingTemplate.RequiredCommandRank.ToString() : "1"; 
		}

		public override void destroy()
		{
			// Unhooks the click before base.destroy nulls m_parent.
			m_parent.gameObject.setClick(openBribeController, false);
			base.destroy();
		}
	}

	public class PVPReadyQueueElement : PVPQueueElement
	{
		private int m_id;

		/// <summary>
		/// Shows only the power icon, and turns off the slot's click sound if the parent has one.
		/// </summary>
		public PVPReadyQueueElement(Transform parent, PowerTemplate template, int id) : base(parent, template)
		{
			m_id = id;

			m_normal.gameObject.SetActive(false);
			m_badge.gameObject.SetActive(false);
			m_timer.gameObject.SetActive(false);
			m_power.gameObject.SetActive(true);

			UISprite icon = m_power.GetComponent<UISprite>();
			icon.spriteName = Template.Icon;

			UIPlaySound sound = parent.GetComponent<UIPlaySound>();
			if (sound != null)
			{
				sound.enabled = false;
			}
		}

		#region Getter/Setter Functions
		public override int Id { get { return m_id; } }
		#endregion
	} 

	public class PVPWaitingQueueElement : PVPQueueElement 
	{
		private int m_id;

		/// <summary>
		/// The timer label is set once here from getMatureTime, with a full progress bar. Nothing
		/// refreshes it later, because update is not overridden.
		/// </summary>
		public PVPWaitingQueueElement(Transform parent, PowerTemplate template, int id) : base(parent, template)
		{
			m_id = id;

			m_normal.gameObject.SetActive(false);
			m_badge.gameObject.SetActive(false);
			m_timer.gameObject.SetActive(true);
			m_power.gameObject.SetActive(true);

			UISprite icon = m_power.GetComponent<UISprite>();
			icon.spriteName = Template.Icon;

			UILabel label = m_timer.gameObject.getTransform("Label").GetComponent<UILabel>();
			UISprite progressBar = m_timer.gameObject.getTransform("Progress Bar").GetComponent<UISprite>();
			progressBar.fillAmount = 1;

			// update timer
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			long milliseconds = player.PowersData.getMatureTime(m_id);
			label.text = TimeUtils.format(milliseconds);
		}

		#region Getter/Setter Functions
		public override int Id { get { return m_id; } }
		#endregion
	}

	public class PVPBuildingQueueElement : PVPQueueElement
	{
		private int m_id;
		private UILabel m_label;
		private UISprite m_progressBar;

		/// <summary>
		/// Caches the timer label and progress bar for update, and makes clicking the slot offer a
		/// skip.
		/// </summary>
		public PVPBuildingQueueElement(Transform parent, PowerTemplate template, int id) : base(parent, template)
		{
			m_id = id;

			m_normal.gameObject.SetActive(false);
			m_badge.gameObject.SetActive(false);
			m_timer.gameObject.SetActive(true);
			m_power.gameObject.SetActive(true);

			m_label = m_timer.gameObject.getTransform("Label").GetComponent<UILabel>();
			m_progressBar = m_timer.gameObject.getTransform("Progress Bar").GetComponent<UISprite>();

			UISprite icon = m_power.GetComponent<UISprite>();
			icon.spriteName = Template.Icon;

			parent.gameObject.setClick(onSkip, true);
		}

		#region Getter/Setter Functions
		public override int Id { get { return m_id; } }
		#endregion
	 
		#region Private Functions

		private void onSkip()
		{		
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int[] cost = getSkipCost();
			if (player.canBuy(cost) == Player.EBuyResult.Success)
			{
				// The popup gets getSkipCost as a delegate and null data. onSkipQuery works out
				// the cost again when the player confirms.
				SpendInfluenceQueryPopupLayer ppl = new SpendInfluenceQueryPopupLayer("notices:supportpower_skipQuery", PopupLayer.EType.YesNo, onSkipQuery, null, getSkipCost);

				ppl.AdditionalCameras.Add(utils.NGUIUtils.UiCam);
				if (world.ui.mechbay.MechBayController.Instance != null)
				{
					ppl.AdditionalCameras.AddRange(world.ui.mechbay.MechBayController.Instance.additionalCameras());
				}
				
				LayerManager.Current.addLayer(ppl);
			}
			else
			{
				PurchaseResourcesController.Create(cost, Localizer.lookup("notices", "generic_notEnoughInfluence"));
			}
		}

		private int[] getSkipCost()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			long milliseconds = player.PowersData.getRemainingTime(Id);
			// The skip price comes from Settings.powerBribeCost applied to the remaining build
			// time in milliseconds.
			int[] influenceCost = CostUtils.createCosts(Settings.powerBribeCost((int)milliseconds));
			return influenceCost;
		}

		private void onSkipQuery(PopupLayer.EResult result, object data)
		{
			if (result == PopupLayer.EResult.Yes)
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				// Recomputed because time has passed since the popup opened, so the charge matches
				// the remaining time at confirmation.
				int[] cost = getSkipCost();
				if (player.spend(cost, Player.EUpdateResourcesContext.SpeedupPowerBuild) == Player.EBuyResult.Success)
				{
					// PVPSupportSlots.onPowerSkipped handles this by calling skipBuild and
					// rebuilding the queue.
					UIDispatcher.Instance.OnPowerSkipped(m_id);
				}
			}
		}

		public override void update(float time)
		{
			base.update(time);

			// update timer
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			float progress = 0;
			// getRemainingTime fills progress through ref. Progress goes to the bar, and the
			// returned milliseconds go to the label.
			long milliseconds = player.PowersData.getRemainingTime(m_id, ref progress);
			m_progressBar.fillAmount = progress;
			m_label.text = TimeUtils.format(milliseconds);
		}

		public override void destroy()
		{
			// Unhooks the skip click before base.destroy clears m_parent.
			m_parent.gameObject.setClick(onSkip, false);
			base.destroy();
			m_progressBar = null;
			m_label = null;
		}
		#endregion
	}

	/// <summary>
	/// The queue strip controller. m_queue holds one element per grid child in use, in grid order,
	/// and the next-build promotion in onPowerComplete depends on that order.
	/// </summary>
	public  class PVPSupportSlots : SupportPowersController
	{
		private Player m_player;
		private List<PVPQueueElement> m_queue;
		
		#region Lifecycle Functions
		public PVPSupportSlots() : base()
		{
		}

		public new void Awake()
		{
			// Created in Awake so that Start, and the events it subscribes to, always find a list.
			m_queue = new List<PVPQueueElement>();
		}

		public void Start()
		{
			m_player = Player.getPlayer(UserSerialization.ELocation.Home);

			initQueue();
			UIDispatcher.Instance.OnPowerStarted += onPowerStarted;
			UIDispatcher.Instance.OnPowerSkipped += onPowerSkipped;
			UIDispatcher.Instance.OnPowerComplete += onPowerComplete;
		}

		private void onPowerStarted(System.Object id)
		{
			// The id is ignored; the whole queue is rebuilt from PowersData.
			initQueue();
		}

		private void onPowerSkipped(System.Object id)
		{
			int index = (int)id;
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			// Marks the build as skipped in player data before rebuilding, so the new elements
			// reflect the skip.
			player.PowersData.skipBuild(index);
			initQueue();
		}

		private void onPowerComplete(System.Object id)
		{			
			int pid = (int)id;
			PVPQueueElement elem = getQueueElement(pid);
			if (elem != null)
			{
				int idx = m_queue.IndexOf(elem);
				// The finished element is replaced in place by a ready one that reuses the same
				// transform, template and id. The old element is then destroyed to unhook its
				// click.
				m_queue[idx] = new PVPReadyQueueElement(elem.Parent, elem.Template, pid);
				elem.destroy();

				// start next build/skip if any
				int next = idx+1;
				// Only a waiting element right after the finished one is promoted. For example,
				// [Ready, Building 3, Waiting 4]: completing 3 gives [Ready, Ready 3, Building 4].
				if (next < m_queue.Count && m_queue[next] is PVPWaitingQueueElement)
				{
					PVPQueueElement elem2 = m_queue[next];
					m_queue[next] = new PVPBuildingQueueElement(elem2.Parent, elem2.Template, elem2.Id);
					elem2.destroy();
				}
			}
		}

		private PVPQueueElement getQueueElement(int id)
		{
			foreach (PVPQueueElement elem in m_queue)
			{
				// Returns the first element with a matching id. Empty elements all report -1.
				if (elem.Id == id)
					return elem;
			}
			return null;
		}

		private void initQueue()
		{
			// Destroys the old elements first, which unhooks their clicks, before new elements
			// take over the same transforms.
			clearQueue();

			Transform grid = utils.UnityUtils.getTransform(gameObject, "Grid");

			// build a queue
			int count = 0;
			int max = combat.CombatState.PowerQueueSize;

			// A queue size of 0 still produces one element, on the first grid child.
			if(max == 0)
			{
				m_queue.Add(m_player.PowersData.createPVPQueueItem(grid.transform.GetChild(0), count++));
			}
			else
			{
				foreach (Transform tr in grid.transform)
				{
					// Uses the first max children in grid order. If the grid has fewer children
					// than max, count stops at the child count.
					if (count < max)
					{
						m_queue.Add(m_player.PowersData.createPVPQueueItem(tr, count++));
					}
					else
						break;
				}
			}

			// remove unused
			for (int i = grid.transform.childCount - 1; i >= count; i--)
				GameObject.DestroyImmediate(grid.transform.GetChild(i).gameObject);

			// if any objects were destroyed, reposition...
			UITable table = grid.GetComponent<UITable>();
			table.repositionNow = true;

			// The frame is sized for at least one slot, to match the single element created when
			// max is 0.
			adjustBackground((max == 0) ? 1 : max);
		}

		private void adjustBackground(int elements)
		{
			Transform backTransform = gameObject.getTransform("Sprite Frame");
			if (elements == 0)
			{
				backTransform.gameObject.SetActive(false);
				return;
			}

			UISprite background = backTransform.GetComponent<UISprite>();
			if (background == null) return;

			// Each slot takes 80 units, with 10-unit gaps around and between slots. For 3 slots:
			// 240 + 40 = 280.
			background.height = (80 * elements) + (10 * (elements + 1));
		}

		public void Update()
		{
			// Timers advance before the elements read them, so each element shows this frame's
			// values.
			m_player.PowersData.updateTimers();

			foreach (PVPQueueElement elem in m_queue)
			{
				float delta = Time.deltaTime;
				elem.update(delta);
			}
		}

		private void clearQueue()
		{
			foreach (PVPQueueElement elem in m_queue)
			{
				elem.destroy();
			}
			m_queue.Clear();
		}
		#endregion

		#region Private Functions
		public void OnDestroy()
		{
			if (UIDispatcher.Instance.OnPowerSkipped != null)
				UIDispatcher.Instance.OnPowerSkipped -= onPowerSkipped;

			if (UIDispatcher.Instance.OnPowerComplete != null)
				UIDispatcher.Instance.OnPowerComplete -= onPowerComplete;

			if (UIDispatcher.Instance.OnPowerStarted != null)
				UIDispatcher.Instance.OnPowerStarted -= onPowerStarted;

			// Unsubscribes first, so no event can rebuild the queue after it has been cleared and
			// nulled.
			clearQueue();
			m_queue = null;
			m_player = null;
		}
		#endregion
	}
}
