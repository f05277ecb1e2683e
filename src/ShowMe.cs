using UnityEngine;
using Engine;
using UI;
using utils;
using world;

/// <summary>
/// The "show me" of a notice: the camera pans to the structure, the text shows as the HUD's tip
/// for a few seconds over it, and the layer ends, handing over to the next layer when one is
/// given.
/// </summary>
public class ShowMe : Layer
{
	private const float PAN_TIME = 0.75f;
	private const float TIP_TIME = 4f;

	private GameObject m_target;
	private Layer m_next;
	private string m_text;
	private Vector3 m_from;
	private float m_time;
	private bool m_tipShown;
	private bool m_finished;

	public ShowMe(GameObject target, Layer next, string text)
	{
		m_target = target;
		m_next = next;
		m_text = text;
	}

	public override void init()
	{
		base.init();
		if (m_target == null || WorldCamera.instance == null)
		{
			// Nothing to show: the layer ends at once and is not pushed.
			Done = true;
			return;
		}
		m_from = WorldCamera.instance.Position;
		m_time = 0f;
		m_tipShown = false;
		m_finished = false;
	}

	public override void update(float time)
	{
		if (m_finished)
		{
			return;
		}
		m_time += time;
		if (m_time < PAN_TIME)
		{
			WorldCamera.instance.setPosition(Vector3.Lerp(m_from, m_target.transform.position, m_time / PAN_TIME));
			return;
		}

		if (!m_tipShown)
		{
			m_tipShown = true;
			WorldCamera.instance.setPosition(m_target.transform.position);
			UIDispatcher.tip(m_text, false);
			return;
		}

		if (m_time >= PAN_TIME + TIP_TIME)
		{
			finish();
		}
	}

	public override void deinit()
	{
		if (m_tipShown)
		{
			UIDispatcher.tip(null, false);
		}
		m_target = null;
		base.deinit();
	}

	private void finish()
	{
		m_finished = true;
		LayerManager.Current.removeLayer(this);
		if (m_next != null)
		{
			LayerManager.Current.addLayer(m_next);
		}
	}
}
