/*
 * Runs a three-panel rating popup. Init finds the panels under the popup object and shows only the
 * rate panel. initPrefab then fills that panel's texts and wires four buttons to onButton, each
 * with its own RateGameController.RatingResult. While the popup is up, the global
 * ProcessManager.onBack is replaced so the back key acts like the close button. On the first
 * answer, onButton puts the previous handler back and reports the result through onResult; Init
 * must run before any button can fire.
 */
using UnityEngine;

namespace world.ui
{
	public class RateGameHandler
	{
		public delegate void onRatingResult(RateGameController.RatingResult result);

		public RateGameController.onRatingResult onResult;

		protected Transform m_enjoyPrompt;
		protected Transform m_dontEnjoyPrompt;
		protected Transform m_ratePromt;
		private Engine.ProcessManager.Callback m_onBackFurther;
		/// <summary>
		/// Set by the first onButton call and never reset, so one handler instance reports a single
		/// result.
		/// </summary>
		private bool m_answered;

		public RateGameHandler()
		{
		}

		/// <summary>
		/// Expects children named ModalWindow_01 to ModalWindow_03 under the popup; after Init only
		/// the rate panel is visible.
		/// </summary>
		public virtual void Init(GameObject popupGameObject)
		{
			this.m_enjoyPrompt = utils.UnityUtils.getTransform(popupGameObject, "ModalWindow_01");
			this.m_dontEnjoyPrompt = utils.UnityUtils.getTransform(popupGameObject, "ModalWindow_02");
			this.m_ratePromt = utils.UnityUtils.getTransform(popupGameObject, "ModalWindow_03");
			this.m_enjoyPrompt.gameObject.SetActive(false);
			this.m_dontEnjoyPrompt.gameObject.SetActive(false);
			this.m_ratePromt.gameObject.SetActive(true);

			this.initPrefab();
		}

		private void initPrefab()
		{
			utils.NGUIUtils.setLabel(this.m_ratePromt.gameObject, "Label Header", Localizer.lookup("notices", "rateGame_rateHeader"));
			utils.NGUIUtils.setLabel(this.m_ratePromt.gameObject, "Label Body", Localizer.lookup("notices", "rateGame_rateBody"));
			utils.NGUIUtils.setClick(this.m_ratePromt.gameObject, "Button 1", () => this.onButton(RateGameController.RatingResult.DontShowAgain));
			utils.NGUIUtils.setClick(this.m_ratePromt.gameObject, "Button 2", () => this.onButton(RateGameController.RatingResult.GiveFeedback));
			utils.NGUIUtils.setClick(this.m_ratePromt.gameObject, "Button 3", () => this.onButton(RateGameController.RatingResult.GoStoreRate));
			utils.NGUIUtils.setClick(this.m_ratePromt.gameObject, "Button Close", () => this.onButton(RateGameController.RatingResult.Later));

			Transform t1 = utils.UnityUtils.getTransform(this.m_ratePromt.gameObject, "Button 1");
			Transform t2 = utils.UnityUtils.getTransform(this.m_ratePromt.gameObject, "Button 2");
			Transform t3 = utils.UnityUtils.getTransform(this.m_ratePromt.gameObject, "Button 3");

			utils.NGUIUtils.setLabel(t1.gameObject, "Label", Localizer.lookup("notices", "rateGame_dontShowAgain"));
			utils.NGUIUtils.setLabel(t2.gameObject, "Label", Localizer.lookup("notices", "rateGame_goForum"));
			utils.NGUIUtils.setLabel(t3.gameObject, "Label", Localizer.lookup("notices", "rateGame_rate"));

			// The old handler must be saved before the swap, or onButton would have nothing to
			// restore and the handler active before the popup would be lost.
			m_onBackFurther = Engine.ProcessManager.onBack;
			Engine.ProcessManager.onBack = onBackButton;
		}

		private void onBackButton(object data)
		{
			// Routes the back key through the close button's click, so it yields
			// RatingResult.Later by the same path as a tap and is likewise ignored after the first
			// answer.
			utils.UnityUtils.clickButton(this.m_ratePromt.gameObject, "Button Close");
		}

		protected void onButton(RateGameController.RatingResult result)
		{
			// The previous back handler is restored before onResult runs, so the result callback
			// already sees it. Only the first answer counts: a tap while the popup closes is ignored.
			if (m_answered)
			{
				return;
			}
			m_answered = true;
			Engine.ProcessManager.onBack = m_onBackFurther;
			m_onBackFurther = null;
			if (this.onResult != null)
			{
				this.onResult(result);
			}
		}
	}
}
