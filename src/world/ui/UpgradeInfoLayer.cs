/*
 * Builds the upgrade info popup. The base layer is set up with the next template and its
 * description, while the displayed stats come from the current template. When the popup is
 * created, it attaches an UpgradeInfoController and hands it the target, the layer's template,
 * both upgrade callbacks and the layer itself.
 */
namespace world.ui
{
	public class UpgradeInfoLayer : ObjectTemplateInfoLayer
	{
		private UnityEngine.GameObject m_target;
		private settings.ObjectTemplate m_currentTemplate;
		private UpgradeObjectController.OnEvent m_onUpgrade;
		private UpgradeObjectController.OnEvent m_onPreUpgrade;
		
		/// <summary>
		/// Two newlines are put in front of the next template's description before it is passed to
		/// the base.
		/// </summary>
		public UpgradeInfoLayer(UnityEngine.GameObject target, settings.ObjectTemplate currentTemplate, settings.ObjectTemplate nextTemplate, UpgradeObjectController.OnEvent onPreUpgrade, UpgradeObjectController.OnEvent onUpgrade, int layer)
			: base(nextTemplate, "\n\n" + nextTemplate.Desc, false, layer)
		{
			m_target = target;
			m_currentTemplate = currentTemplate;
			m_onPreUpgrade = onPreUpgrade;
			m_onUpgrade = onUpgrade;
		}

		protected override Engine.InfoController getController (UnityEngine.GameObject popup)
		{
			UpgradeInfoController infoController = popup.AddComponent<UpgradeInfoController>();
			infoController.Target = m_target;
			infoController.Template = Template;
			infoController.OnUpgrade = m_onUpgrade;
			infoController.OnPreUpgrade = m_onPreUpgrade;
			infoController.Layer = this;
		
			return infoController;
		}

		protected override string Title
		{
			get { return Localizer.lookup("ui", "objectUpgrade_title", Localizer.sub("value", base.Title)); }
		}

		public override void init ()
		{
			base.init ();
			
			// The level label is set empty after the base initialisation.
			utils.NGUIUtils.setLabel(Screen, "Label Level", string.Empty);
		}

		protected override settings.ObjectTemplate DisplayTemplate
		{
			// Returning the current template lets the popup compare it against the next one, with
			// ShowNext kept on.
			get { return m_currentTemplate; }
		}

		protected override bool ShowNext
		{
			get { return true; }
		}
	}
}
