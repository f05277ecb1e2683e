using System.Collections.Generic;
using UnityEngine;
using Engine;
using combat;

/// <summary>
/// The timer of a fight, on the HUD's "Timer" object: from the battle's start it counts down
/// Settings.CombatTimerSeconds on its label, and when the time is up the fight ends by the timer
/// (OnEnd with timerExpired). A tutorial target may hide the time; it runs all the same. Its cheat
/// ends the fight at once as a win: every enemy unit and structure takes damage beyond its health,
/// so the battle finds the enemy defeated.
/// </summary>
public class CombatTimer : MonoBehaviour
{
	private float m_remaining;
	private bool m_running;
	private UILabel m_label;

	public static void cheatWin()
	{
		// A copy: the units killed leave the list.
		List<GameObject> enemies = new List<GameObject>(ObjectManager.instance.EnemyUnits);
		foreach (GameObject enemy in enemies)
		{
			if (enemy != null)
			{
				enemy.SendMessage(BodyModule.DAMAGE, new BodyModule.DamageInfo(float.MaxValue, 0, 0f), SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	private void Awake()
	{
		CombatDispatcher.instance.OnCombatStart += onCombatStart;
		CombatDispatcher.instance.OnEnd += onEnd;
	}

	private void OnDestroy()
	{
		CombatDispatcher.instance.OnCombatStart -= onCombatStart;
		CombatDispatcher.instance.OnEnd -= onEnd;
	}

	private void onCombatStart()
	{
		m_remaining = settings.Settings.CombatTimerSeconds;
		m_running = true;
		bool hidden = CombatState.TutorialTarget != null && CombatState.TutorialTarget.HideCombatTimer;
		m_label.gameObject.SetActive(!hidden);
		show();
	}

	private void onEnd(bool playerQuit, bool timerExpired)
	{
		m_running = false;
	}

	private void Start()
	{
		m_label = GetComponentInChildren<UILabel>();
	}

	private void Update()
	{
		if (!m_running)
		{
			return;
		}
		m_remaining = Mathf.Max(0f, m_remaining - Time.deltaTime);
		show();
		// A replay's timer counts down as the fight's did, but the replay ends where its record does.
		if (m_remaining <= 0f && CombatState.Mode != CombatState.EMode.Replay)
		{
			CombatDispatcher.instance.OnEnd(false, true);
		}
	}

	// Minutes and seconds left, rounded up: 180 shows 3:00, 59.5 shows 1:00.
	private void show()
	{
		int seconds = Mathf.CeilToInt(m_remaining);
		m_label.text = (seconds / 60) + ":" + (seconds % 60).ToString("00");
	}
}
