/*
 * Shows a charge-up effect by enabling the child named ChargeUp and playing its tween, optionally
 * queueing a sound; Start must run first to cache both.
 */
using UnityEngine;

namespace units {

	public class AbilityChargeUp : MonoBehaviour {

		private Transform m_chargeUp;
		private UIPlayTween m_tween;

		public void Start() {
			m_chargeUp = utils.UnityUtils.getTransform(this.gameObject,"ChargeUp");
			m_chargeUp.gameObject.SetActive(true);
			m_tween = m_chargeUp.GetComponent<UIPlayTween>();	
			m_chargeUp.gameObject.SetActive(false);
		}

		public void Play(bool sound) {
			// Play does nothing while this object is inactive or before Start has found the child.
			if (!this.gameObject.activeSelf || m_chargeUp == null)
				return;
			m_chargeUp.gameObject.SetActive(true);
			m_tween.Play(true);
			if (!sound)
				return;
			Engine.audio.AudioManager.Instance.queue("chargeUp", 0);
		}

		public void OnDestroy() {
			m_chargeUp = null; m_tween = null;
		}
	}

}
