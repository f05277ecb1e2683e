/*
 * Base queue slot and two simple states for the support screen, whose slot prefab has Locked,
 * Progress, Ready, Empty, Waiting and Sprite Icon children. init shows exactly the children whose
 * matching virtual flag a subclass overrides to true, sets the icon sprite when Icon is not null,
 * and then runs convertStrings on the slot. LockedQueueElement also makes its Locked child open an
 * explanatory popup, and EmptyQueueElement reports itself free and unused. The base supplies the
 * defaults of no skip, a null cost and an Id of -1.
 */
using System.Collections.Generic;

using UnityEngine;

using utils;
using settings;
using Engine;

namespace world
{
	public class QueueElement
	{
		private Transform m_parent;
		private PowerTemplate m_template;

		#region Lifecycle Functions
		public QueueElement(Transform parent, PowerTemplate template)
		{
			m_template = template;
			// init runs inside the base constructor. Overrides of the flags and Icon must
			// therefore not depend on state set in a subclass constructor body.
			init(parent);
		}

		public virtual void init(Transform parent)
		{
			m_parent = parent;

			// The order must match the index walk below: five state children, then the icon at the
			// last index.
			Transform[] trans = new 
			Transform[] 
			{ 
				m_parent.gameObject.getTransform("Locked"),
				m_parent.gameObject.getTransform("Progress"),
				m_parent.gameObject.getTransform("Ready"),
				m_parent.gameObject.getTransform("Empty"),
				m_parent.gameObject.getTransform("Waiting"),
				m_parent.gameObject.getTransform("Sprite Icon") 
			};
			int index = 0;
			trans[index++].gameObject.SetActive(Locked);
			trans[index++].gameObject.SetActive(Progress);
			trans[index++].gameObject.SetActive(Ready);
			trans[index++].gameObject.SetActive(Empty);
			trans[index++].gameObject.SetActive(Waiting);
			string iconName = Icon;
			// A null Icon hides the sprite and leaves its spriteName untouched.
			trans[index].gameObject.SetActive(iconName != null);
			if (iconName != null)
			{
				UISprite sprite = trans[index].GetComponent<UISprite>();
				sprite.spriteName = iconName;
			}
			parent.gameObject.convertStrings();
		}

		public virtual void update(float time)
		{

		}
		#endregion

		#region Getter/Setter Functions
		/// <summary>
		/// The defaults describe an occupied slot that is not free, cannot skip, and has no skip
		/// cost.
		/// </summary>
		public virtual bool isFree() { return false; }

		public virtual bool isInUse() { return true; }

		public virtual int Id { get { return -1; } }

		public Transform Parent { get { return m_parent; } }

		public virtual bool skip() { return false; }

		public virtual int[] skipCost() { return null; }

		public PowerTemplate Template { get { return m_template; } }
		#endregion

		#region Protected Functions
		protected string cancelString(int id)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			// Looks up the refund for the given id and formats its single nonzero entry as value1
			// and that resource's name as value2 in the cancel prompt.
			int[] refund = player.PowersData.getRefund(id);
			int idx = CostUtils.nonZeroIndex(refund);
			int cost = CostUtils.nonZeroCost(refund);
			Dictionary<string, string> paramz = new Dictionary<string, string>();
			paramz.Add("value1", TextUtils.getResourceString(idx, cost));
			paramz.Add("value2", TextUtils.getResourceName(idx));
			return Localizer.lookup("notices", "supportpower_cancelQuery", paramz);
		}

		protected virtual bool Locked { get { return false; } }

		protected virtual bool Progress { get { return false; } }

		protected virtual bool Ready { get { return false; } }

		protected virtual bool Waiting { get { return false; } }

		protected virtual bool Empty { get { return false; } }

		protected virtual string Icon { get { return null; } }
		#endregion
	}

	public class LockedQueueElement : QueueElement
	{
		#region Lifecycle Functions

		public LockedQueueElement(Transform parent) : base(parent, null)
		{
			Transform locked = parent.gameObject.getTransform("Locked");
			// The click goes on the Locked child, not on the slot's parent.
			locked.gameObject.setClick(onClicked, true);
		}
		#endregion

		#region Getter/Setter Functions

		protected override bool Locked { get { return true; } }

		public override bool isInUse() { return false; }
		#endregion

		#region Private Functions
		private void onClicked()
		{
			PopupLayer obj = new PopupLayer(Localizer.lookup("notices", "supportPower_lockedQueue"), PopupLayer.EType.Ok);
			obj.Header = Localizer.lookup("notices", "supportPower_lockedQueueHeader");
			obj.Icon = "ic_Alert";
			// The popup targets SupportScreenController.Instance and also uses the UI and item
			// cameras.
			obj.Target = SupportScreenController.Instance.gameObject;
			obj.AdditionalCameras.Add(NGUIUtils.UiCam);
			obj.AdditionalCameras.Add(NGUIUtils.ItemCamera().camera);
			LayerManager.Current.addLayer(obj);
		}
		#endregion
	}

	public class EmptyQueueElement : QueueElement
	{
		#region Lifecycle Functions
		public EmptyQueueElement(Transform parent) : base(parent, null)
		{
		}
		#endregion

		#region Getter/Setter Functions
		/// <summary>
		/// The only state that is both free and not in use.
		/// </summary>
		public override bool isFree() { return true; }

		public override bool isInUse() { return false; }

		protected override bool Empty { get { return true; } }
		#endregion
	}
}
