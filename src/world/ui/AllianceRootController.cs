/*
 * Hides this object while the alliance UI is shown. When that UI closes, it shows the object
 * again, or it runs dispose and destroys the object if the home player joined an alliance in the
 * meantime.
 */
using UI;
using UnityEngine;

namespace world.ui
{
	public class AllianceRootController : MonoBehaviour
	{
		bool m_wasInAlliance;

		protected virtual void Start()
		{
			useGUILayout = false;

			UIDispatcher.Instance.OnDisplayAlliance += onDisplayAlliance;
			UIDispatcher.Instance.OnHideAlliance += onHideAlliance;
		}

		protected virtual void OnDestroy()
		{
			UIDispatcher.Instance.OnDisplayAlliance -= onDisplayAlliance;
			UIDispatcher.Instance.OnHideAlliance -= onHideAlliance;
		}

		void onDisplayAlliance(object id)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			// Remembered so that onHideAlliance can tell whether membership began while the
			// alliance UI was open.
			m_wasInAlliance = !string.IsNullOrEmpty(player.Alliance);
			gameObject.SetActive(false);
		}

		void onHideAlliance()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			bool inAlliance = !string.IsNullOrEmpty(player.Alliance);
			if (!m_wasInAlliance && inAlliance)
			{
				dispose();
				Destroy(gameObject);
			}
			else
			{
				gameObject.SetActive(true);
			}
		}

		protected virtual void dispose()
		{

		}
	}
}
