/*
 * Idle state for a support-powers structure that shows a progress bar over the structure, with one
 * slot icon per queue place. On enter it registers for the dispatcher's support-queue query and
 * builds the bar; on exit it unregisters and disposes the bar, so the two must stay paired. Every
 * half second of updates it refreshes the home player's power timers and redraws the bar. The
 * queue size comes from the structure's template, or from its parent template while an upgrade is
 * underway, and is public and static so the upgrade state can answer the same query.
 */
using System;
using UnityEngine;
using Engine;
using settings;
using world;
using units.states;
using utils;

namespace units.states.structure
{
	public class SupportIdleState : UpgradableIdleState
	{
		private ProgressBar m_bar;
		private PowersData.Status m_status;
		private float m_timeout;
		
		public SupportIdleState() {
		}
		
		protected override void clicked() {
			ContextMenuController.Create(Owner, m_objectTemplate, typeof(SupportStructureContextMenu));
		}
		
		public override State.EResult enter(object data) {
			StateDispatcher.instance.OnGetSupportQueue += onGetSupportQueue;
			// A single Status object is refilled by getStatus on every refresh.
			m_status = new PowersData.Status();
			m_bar = new ProgressBar();
			m_bar.init(Owner);
			// Moves the SupportPowers slot container to y = -32 in the bar's local space and shows
			// it.
			Transform supportTransform = UnityUtils.getTransform(m_bar.Bar, "SupportPowers");
			Vector3 position = supportTransform.localPosition;
			position.y = -32f;
			supportTransform.localPosition = position;
			supportTransform.gameObject.SetActive(true);
			return base.enter(data);
		}
		
		public override void exit(Statemachine.EExitState exitState) {
			StateDispatcher.instance.OnGetSupportQueue -= onGetSupportQueue;
			m_bar.dispose();
			m_bar = null;
			base.exit(exitState);
		}
		
		public override State.EResult update(float time) {
			m_timeout -= time;
			if (m_timeout <= 0) {
				// The field starts at zero, so the first update after construction refreshes at
				// once; after that, refreshes come at most every 0.5 seconds.
				m_timeout = 0.5f;
				Player homeShip = Player.getPlayer(UserSerialization.ELocation.Home);
				homeShip.PowersData.updateTimers();
				updateBar();
			}
			return base.update(time);
		}
		
		private void updateBar() {
			Player homeShip = Player.getPlayer(UserSerialization.ELocation.Home);
			homeShip.PowersData.getStatus(m_status);
			Transform transform = null;
			transform = UnityUtils.getTransform(m_bar.Bar, "Background");
			// Background, foreground and label are shown only while Percent is above zero.
			transform.gameObject.SetActive(m_status.Percent > 0.0f);
			transform = UnityUtils.getTransform(m_bar.Bar, "Foreground");
			transform.gameObject.SetActive(m_status.Percent > 0.0f);
			transform = UnityUtils.getTransform(m_bar.Bar, "Label");
			transform.gameObject.SetActive(m_status.Percent > 0.0f);
			
			int slots = queueSize(Owner.GetInstanceID());
			transform = UnityUtils.getTransform(m_bar.Bar, "SupportPowers");
			if (m_status.Percent > 0.0f) {
				m_bar.Value = m_status.Percent;
				NGUIUtils.setLabel(m_bar.Bar, "Label", TimeUtils.format(m_status.Time));
			}
			bool reposition = false;
			// Each slot index at or beyond the current child count copies the first child, so the
			// container needs at least one child. The GetChild(i) loop below relies on the copies
			// landing in this container.
			for (int i = 0; i < slots; i++) {
				if (i >= transform.childCount) {
					UnityUtils.copy(transform.GetChild(0).gameObject);
					reposition = true;
				}
			}
			// The table is repositioned only when copies were added, to lay them out.
			if (reposition) {
				UITable table = transform.GetComponent<UITable>();
				table.Reposition();
			}
			for (int i = 0; i < slots; i++) {
				GameObject slot = transform.GetChild(i).gameObject;
				bool isProgress = false;
				bool isReady = false;
				// A slot beyond the reported states is empty. Within range, QUEUED or READY shows
				// progress, COMPLETE shows ready, and any other value shows empty, so exactly one
				// sprite is active per slot.
				bool isEmpty = i >= m_status.State.Count;
				if (i < m_status.State.Count) {
					if (m_status.State[i] == (int)PowersData.Type.QUEUED || m_status.State[i] == (int)PowersData.Type.READY) {
						isProgress = true;
					}
					else if (m_status.State[i] == (int)PowersData.Type.COMPLETE) {
						isReady = true;
					}
					else {
						isEmpty = true;
					}
				}
				Transform[] transforms = {
					UnityUtils.getTransform(slot, "Sprite Ready"),
					UnityUtils.getTransform(slot, "Sprite Progress"),
					UnityUtils.getTransform(slot, "Sprite Empty")
				};
				transforms[0].gameObject.SetActive(isReady);
				transforms[1].gameObject.SetActive(isProgress);
				transforms[2].gameObject.SetActive(isEmpty);
			}
		}
		
		/// <summary>
		/// Returns 0 when the object has no ObjectManager entry. Otherwise the template comes from
		/// the object's StoredDataModule, and the cast assumes a SupportPowersObjectTemplate.
		/// </summary>
		public static int queueSize(int id) {
			ObjectManager.Entry entry = ObjectManager.instance.getEntry(id);
			
			if (entry != null) {
				StoredDataModule storedData = entry.obj.GetComponent<StoredDataModule>();
				ObjectTemplate template = storedData.getTemplate();
				
				// If we're upgrading, we need to go to the previous level to get the queue size.
				if (StateDispatcher.instance.OnUpgrading != null) {
					// UpgradeState's handler sets this to true only for its own owner's id, so it
					// stays false for objects that are not upgrading.
					object result = false;
					StateDispatcher.instance.OnUpgrading(id, ref result);
					if ((bool)result == true) {
						string parentId = UpgradeMatrix.getParent(template.Id);
						template = settings.ObjectTemplate.getTemplate(parentId);
					}
				}
				SupportPowersObjectTemplate supportTemplate = template as SupportPowersObjectTemplate;
				return supportTemplate.QueueSize;
			}
			return 0;
		}
		
		private void onGetSupportQueue(int id, ref object data) {
			// The id argument is ignored and each registered instance writes its own queue size,
			// so with several registered handlers the last one invoked sets the value.
			data = queueSize(Owner.GetInstanceID());
		}
	}
}
