using System.Collections.Generic;
using UnityEngine;

using Engine;
using settings;
using UI;
using utils;
using world.ui;

namespace world
{
	/// <summary>
	/// The support structure's screen: a card for each support power the player can build, which
	/// the player buys to start building it, and the build queue: an element for each slot of the
	/// support structure's queue, locked beyond them. One screen is open at a time; Instance is the
	/// open one (the target of the popups opened over it), null when none is.
	/// </summary>
	public class SupportScreenController : SupportPowersController
	{
		public const string PREFAB = "UI/Game/SupportPowers";
		public const string LOCATION = "supportPowers";

		public static SupportScreenController Instance = null;

		private List<StorePowerSlot> m_storeSlots = new List<StorePowerSlot>();
		private List<QueueElement> m_queue = new List<QueueElement>();
		private ProcessManager.Callback m_onBackFurther;

		public static void Create()
		{
			if (Instance != null)
			{
				return;
			}
			GameObject obj = NGUIUtils.Create(PREFAB, 1);
			obj.AddComponent<SupportScreenController>();
		}

		void Awake()
		{
			Instance = this;
		}

		void Start()
		{
			NGUIUtils.setClick(gameObject, "Button Close", onClose);
			NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("ui", "support_powers"));
			m_onBackFurther = ProcessManager.onBack;
			ProcessManager.setOnBack(onBack);

			initCards();
			queueChanged();
			UIDispatcher.Instance.OnPowerSkipped += onPowerSkipped;
			UIDispatcher.Instance.OnPowerCancelled += onPowerCancelled;
			UIDispatcher.Instance.OnPowerComplete += onPowerComplete;
		}

		void Update()
		{
			foreach (StorePowerSlot slot in m_storeSlots)
			{
				slot.update(Time.deltaTime);
			}
			// Timers advance before the elements read them; a power built rebuilds the queue.
			Player.getPlayer(UserSerialization.ELocation.Home).PowersData.updateTimers();
			foreach (QueueElement element in m_queue)
			{
				element.update(Time.deltaTime);
			}
		}

		void OnDestroy()
		{
			UIDispatcher.Instance.OnPowerSkipped -= onPowerSkipped;
			UIDispatcher.Instance.OnPowerCancelled -= onPowerCancelled;
			UIDispatcher.Instance.OnPowerComplete -= onPowerComplete;
			if (Instance == this)
			{
				Instance = null;
			}
		}

		/// <summary>
		/// One card per power, laid in the screen's table; the table's first child is the card
		/// template, copied as needed.
		/// </summary>
		private void initCards()
		{
			Transform grid = UnityUtils.getTransform(gameObject, "Table");
			List<PowerTemplate> powers = getAvailablePowers();

			int count = grid.childCount;
			for (int i = count; i < powers.Count; ++i)
			{
				UnityUtils.copy(grid.GetChild(0).gameObject);
			}

			float z = 0.1f;
			for (int i = 0; i < powers.Count; ++i)
			{
				StorePowerSlot slot = new StorePowerSlot(powers[i], this, NGUIUtils.LAYER_FOREGROUND_OBJECT);
				slot.init(grid.GetChild(i).gameObject, z);
				m_storeSlots.Add(slot);
				z += 0.1f;
			}
			for (int i = powers.Count; i < count; ++i)
			{
				GameObject.Destroy(grid.GetChild(i).gameObject);
			}
		}

		/// <summary>
		/// The queue's elements built anew from the powers data: one for each slot of the support
		/// structure's queue, the slots beyond them locked.
		/// </summary>
		protected override void queueChanged()
		{
			Transform grid = UnityUtils.getTransform(gameObject, "Queue");
			PowersData powers = Player.getPlayer(UserSerialization.ELocation.Home).PowersData;
			int slots = queueSize();
			m_queue.Clear();
			for (int i = 0; i < grid.childCount; ++i)
			{
				Transform slot = grid.GetChild(i);
				m_queue.Add(i < slots ? powers.createQueueItem(slot, i) : new LockedQueueElement(slot));
			}
		}

		/// <summary>
		/// The slots of the support structure's queue (OnGetSupportQueue); 0 when none answers.
		/// </summary>
		private int queueSize()
		{
			object slots = 0;
			if (units.states.StateDispatcher.instance.OnGetSupportQueue != null)
			{
				units.states.StateDispatcher.instance.OnGetSupportQueue(0, ref slots);
			}
			return (int)slots;
		}

		private void onPowerSkipped(object id)
		{
			Player.getPlayer(UserSerialization.ELocation.Home).PowersData.skipBuild((int)id);
			UserSerialization.savePlayerForCache();
			queueChanged();
		}

		private void onPowerCancelled(object id)
		{
			if (Player.getPlayer(UserSerialization.ELocation.Home).PowersData.cancelBuild((int)id))
			{
				UserSerialization.savePlayerForCache();
				queueChanged();
			}
		}

		private void onPowerComplete(object id)
		{
			queueChanged();
		}

		/// <summary>
		/// Buys the power of the card at the price the card shows (PowerCost): it goes into the build
		/// queue, and the server is told where it was bought. Without the resources the
		/// purchase screen opens for what is missing; with every slot of the support structure's queue
		/// (OnGetSupportQueue) taken, the queue's locked notice shows.
		/// </summary>
		public override void storeSlotSelected(StorePowerSlot slot)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			PowersData.Status queue = new PowersData.Status();
			player.PowersData.getStatus(queue);
			if (queue.State.Count >= queueSize())
			{
				PopupLayer popup = new PopupLayer(Localizer.lookup("notices", "supportPower_lockedQueue"), PopupLayer.EType.Ok);
				popup.Header = Localizer.lookup("notices", "supportPower_lockedQueueHeader");
				popup.Target = gameObject;
				popup.AdditionalCameras.Add(NGUIUtils.UiCam);
				LayerManager.Current.addLayer(popup);
				return;
			}
			int[] cost = slot.Template.PowerCost();
			Player.EBuyResult result = player.canBuy(cost);
			if (result == Player.EBuyResult.Success)
			{
				player.spend(cost, Player.EUpdateResourcesContext.BuyItem, slot.Template.Id);
				rpc.Inventory.buy(slot.Template.Id, null, player.resources(), player.Tier.Points, null, LOCATION);
				onBuyComplete(result, slot.Template.Id, slot);
			}
			else if (result == Player.EBuyResult.NoCash)
			{
				PurchaseResourcesController.Create(cost, Localizer.lookup("notices", "generic_notEnoughResources"), null, slot, LOCATION, gameObject);
			}
		}

		private void onBuyComplete(Player.EBuyResult result, string id, object data)
		{
			if (result == Player.EBuyResult.Success)
			{
				StorePowerSlot slot = data as StorePowerSlot;
				Player.getPlayer(UserSerialization.ELocation.Home).PowersData.addPower(slot.Template);
				UserSerialization.savePlayerForCache();
				// The card is not built again here: its click, which is running, would be set anew
				// and run again.
				queueChanged();
			}
		}

		private void onBack(object data)
		{
			onClose();
		}

		protected override void onClose()
		{
			foreach (StorePowerSlot slot in m_storeSlots)
			{
				slot.dispose();
			}
			m_storeSlots.Clear();

			ProcessManager.setOnBack(m_onBackFurther);
			m_onBackFurther = null;

			base.onClose();
		}
	}
}
