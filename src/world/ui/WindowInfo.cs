/*
 * Specializes WindowInfoController for mechs and objects. MechInfoController always shows bars.
 * ObjectInfoController shows bars only for templates that have no amounts and are not boosts. It
 * shows a build timer when opened from the build menu for a template with non-zero build time, and
 * fills the cap text and icon from CapTemplate.
 */
using UI;
using UnityEngine;

namespace world.ui
{
	public class MechInfoController : WindowInfoController
	{
		protected override bool ShowBars
		{
			get
			{
				return true;
			}
		}
	}
	public class ObjectInfoController : WindowInfoController
	{
		public settings.ObjectTemplate Template;

		public bool FromBuildMenu;

		protected override void Start()
		{
			base.Start();

			Transform t = utils.UnityUtils.getTransform(base.gameObject, "Timer");
			if (!this.FromBuildMenu || this.Template.BuildTime == 0)
			{
				t.gameObject.SetActive(false);
			}
			else
			{
				t.gameObject.SetActive(true);
				utils.NGUIUtils.setLabel(t.gameObject, "Label", utils.TimeUtils.format(this.Template.BuildTime));
			}
		}

		protected override bool ShowBars
		{
			get
			{
				return !this.Template.hasAmounts() && !this.Template.isBoost();
			}
		}

		protected override string Cap(Player player)
		{
			bool isUpgrade = false;
			return settings.CapTemplate.getDisplayString(player, this.Template, ref isUpgrade);
		}

		/// <summary>
		/// Returns true only when CapTemplate.getIcon yields a sprite name. In that case Label Cap
		/// 2, found under this window, gets the cap text, a built caption and that sprite.
		/// </summary>
		protected override bool setCapInfo(GameObject parent, string cap)
		{
			bool upgrade = false;
			string caption = settings.CapTemplate.getIcon(this.Template, ref upgrade);
			if (caption != null)
			{
				Transform t = utils.UnityUtils.getTransform(base.gameObject, "Label Cap 2");
				t.gameObject.SetActive(true);
				utils.NGUIUtils.setLabel(base.gameObject, "Label Cap 2", cap);
				utils.NGUIUtils.setLabel(t.gameObject, "Label", Localizer.lookup("ui", "objectInfo_built"));
				UISprite sprite = t.GetComponentInChildren<UISprite>();
				sprite.spriteName = caption;

				return true;
			}

			return false;
		}
	}
}
