using UnityEngine;

namespace world.ui.mechbay
{
	/// <summary>
	/// The splash shown when a mech is bought. A tap anywhere closes it, and OnComplete, when set,
	/// runs once it is gone.
	/// </summary>
	public class MechPurchaseBehaviour : MonoBehaviour
	{
		public WorldDispatcher.onCallback OnComplete;

		private void OnClick()
		{
			Destroy(gameObject);
		}

		private void OnDestroy()
		{
			if (OnComplete != null)
			{
				OnComplete();
				OnComplete = null;
			}
		}
	}
}
