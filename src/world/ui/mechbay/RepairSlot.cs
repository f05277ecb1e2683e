using UnityEngine;
using utils;

namespace world.ui.mechbay
{
	/// <summary>
	/// One offer of the repair screen (a repair drone, a plasma repair of one mech or of all): its
	/// panel shows the header, the duration, the boost and the share of the repair time left, the
	/// offer's models at their places before its background, and the purchase and info buttons.
	/// </summary>
	public abstract class RepairSlot
	{
		protected Transform m_parent;
		protected string m_mechId;
		protected RepairMechController m_screen;

		protected RepairSlot(Transform parent, string mechId, RepairMechController screen)
		{
			m_parent = parent;
			m_mechId = mechId;
			m_screen = screen;
		}

		protected abstract string Header { get; }
		/// <summary>The repair's time with this offer, in seconds.</summary>
		protected abstract long getRepairTime();

		protected virtual string Duration		{	get { return TimeUtils.format(getRepairTime()); }	}
		/// <summary>The boost's label; null for an offer that is no boost, whose label is hidden.</summary>
		protected virtual string Boost			{	get { return null; }	}
		/// <summary>The share of the repair time left with the offer (1 is no gain).</summary>
		protected virtual float Percent			{	get { return 1f; }	}
		/// <summary>The panel's background texture; null keeps the panel's own.</summary>
		protected virtual string Texture		{	get { return null; }	}
		/// <summary>The model shown at each of getPositions; null shows none.</summary>
		protected virtual string Template		{	get { return null; }	}
		/// <summary>The offer's shop model, shown at the panel's centre; null shows none.</summary>
		protected virtual string ShopTemplate	{	get { return null; }	}
		/// <summary>The model behind the others; null shows none.</summary>
		protected virtual string BackgroundTemplate	{	get { return null; }	}
		protected virtual float DisplayScale	{	get { return 1f; }	}
		protected virtual int LUTIndex			{	get { return 0; }	}
		protected virtual float LUTIntensity	{	get { return 1f; }	}

		/// <summary>Where the models stand, paired by index with getRotations.</summary>
		protected virtual Vector3[] getPositions()		{ return new Vector3[0]; }
		protected virtual Quaternion[] getRotations()	{ return new Quaternion[0]; }

		/// <summary>The info button; an offer with nothing more to tell (repair all) opens nothing.</summary>
		protected virtual void onInfo()
		{
		}

		public virtual void init()
		{
			GameObject panel = m_parent.gameObject;
			NGUIUtils.setLabel(panel, "Label Header", Header);
			refresh(m_mechId);

			Transform boost = UnityUtils.getTransform(panel, "Label Boost");
			if (boost != null)
			{
				boost.gameObject.SetActive(Boost != null);
				if (Boost != null)
				{
					NGUIUtils.setLabel(panel, "Label Boost", Boost);
				}
			}

			Transform percent = UnityUtils.getTransform(panel, "Progress Bar");
			if (percent != null && percent.GetComponent<UISlider>() != null)
			{
				percent.GetComponent<UISlider>().value = Percent;
			}

			Transform background = UnityUtils.getTransform(panel, "Texture Background");
			if (Texture != null && background != null && background.GetComponent<UITexture>() != null)
			{
				background.GetComponent<UITexture>().mainTexture = Resources.Load<Texture>(Texture);
			}

			NGUIUtils.setClick(panel, "Button Purchase", onClicked);
			NGUIUtils.setClick(panel, "Button Info", onInfo);

			createDisplayObjects();
		}

		/// <summary>
		/// The slot shows the mech with that id from now on; the duration is computed again.
		/// </summary>
		public virtual void refresh(string mechId)
		{
			m_mechId = mechId;
			NGUIUtils.setLabel(m_parent.gameObject, "Label Duration", Duration);
		}

		/// <summary>
		/// Every purchase press is heard; what it buys is the offer's own.
		/// </summary>
		protected virtual void onClicked()
		{
			Engine.audio.AudioManager.Instance.queue("click", 0);
		}

		private void createDisplayObjects()
		{
			if (BackgroundTemplate != null)
			{
				GameObject background = UnityUtils.createDisplayObject(m_parent, BackgroundTemplate, DisplayScale);
				background.transform.localPosition = Vector3.zero;
			}
			if (ShopTemplate != null)
			{
				GameObject shop = UnityUtils.createDisplayObject(m_parent, ShopTemplate, DisplayScale);
				shop.transform.localPosition = Vector3.zero;
			}
			if (Template == null)
			{
				return;
			}

			Vector3[] positions = getPositions();
			Quaternion[] rotations = getRotations();
			for (int i = 0; i < positions.Length; ++i)
			{
				GameObject model = UnityUtils.createDisplayObject(m_parent, Template, DisplayScale);
				model.transform.localPosition = positions[i];
				model.transform.localRotation = rotations[i];
				if (LUTIndex != 0)
				{
					UnityUtils.SetLUT(model, LUTIndex, LUTIntensity);
				}
			}
		}
	}
}
