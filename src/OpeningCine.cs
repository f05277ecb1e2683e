using UnityEngine;
using Engine;
using UI;
using world;

/// <summary>
/// The opening of the game on the home base: with the HUD hidden, the camera sweeps down from
/// high above onto the command ship while the tip tells of the coming invasion. Once it is over
/// the HUD comes back, the opening step of the tutorial is done and the home base goes on with
/// its starting layers.
/// </summary>
public class OpeningCine : Layer
{
	private const float CINE_TIME = 6f;
	// Where the sweep starts, above and behind the command ship.
	private static readonly Vector3 START_OFFSET = new Vector3(0f, 60f, -80f);

	private Vector3 m_from;
	private Vector3 m_to;
	private float m_time;
	private bool m_finished;

	public override void init()
	{
		base.init();
		GameObject mainHull = ObjectManager.instance.getObject("MainHull", true);
		m_to = mainHull != null ? mainHull.transform.position : WorldCamera.instance.Position;
		m_from = m_to + START_OFFSET;
		m_time = 0f;
		m_finished = false;

		UIDispatcher.Instance.showHud(false);
		WorldCamera.instance.setPosition(m_from);
		UIDispatcher.tip("tutorial:openingInvasion", false);
	}

	public override void update(float time)
	{
		if (m_finished)
		{
			return;
		}
		m_time += time;
		// Eases out: fast at first, slowing down over the command ship.
		float t = Mathf.Clamp01(m_time / CINE_TIME);
		t = 1f - (1f - t) * (1f - t);
		WorldCamera.instance.setPosition(Vector3.Lerp(m_from, m_to, t));
		if (m_time >= CINE_TIME)
		{
			finish();
		}
	}

	private void finish()
	{
		m_finished = true;
		UIDispatcher.tip(null, false);
		UIDispatcher.Instance.showHud(true);
		Player player = Player.getPlayer(UserSerialization.ELocation.Home);
		player.TutorialData.complete((int)MainTutorialSeq.OPENING_INVASION, true);
		LayerManager.Current.removeLayer(this);
		WorldDispatcher.setStartingLayer();
	}
}
