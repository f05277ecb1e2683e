using UnityEngine;
using world;

/// <summary>
/// Root behaviour of the combat scene; the current phase is updated with it.
/// </summary>
public class CombatInstance : MonoBehaviour
{
	private static CombatInstance s_instance;
	private static combat.EventQueue s_eventQueue = new combat.EventQueue();
	private static AIProcess s_aiProcess;

	/// <summary>
	/// Whether a combat scene is running.
	/// </summary>
	public static bool Active()
	{
		return s_instance != null;
	}

	/// <summary>
	/// The combat events (damage, effects, sounds, objects made and removed) that the units'
	/// states and weapons give on the AI thread; they run on the main thread each frame.
	/// </summary>
	public static combat.EventQueue EventQueue
	{
		get { return s_eventQueue; }
	}

	/// <summary>
	/// The thread that runs the units' state machines and the delayed shots.
	/// </summary>
	public static AIProcess AIProcess
	{
		get { return s_aiProcess; }
	}

	/// <summary>
	/// Tries the defences of a member of the player's alliance: the member's base is scouted, then
	/// fought as a test that changes neither side.
	/// </summary>
	public static void AttackAllianceMember(int location, int memberId)
	{
		combat.CombatState.Location = location;
		combat.CombatState.TargetUserId = memberId;
		combat.CombatState.Type = combat.CombatState.EType.TestDefences;
		LoadSceneInstance.LoadScene(LoadSceneInstance.ESceneType.Scout);
	}

	protected virtual void Awake()
	{
		s_instance = this;
		s_eventQueue = new combat.EventQueue();
		s_aiProcess = new AIProcess();
		s_aiProcess.init();
	}

	protected virtual void Update()
	{
		s_aiProcess.update(Time.deltaTime);
		s_eventQueue.execute();
	}

	protected virtual void OnDestroy()
	{
		if (s_aiProcess != null)
		{
			s_aiProcess.deinit();
			s_aiProcess = null;
		}
		// Events left over from this fight are not run in the next.
		s_eventQueue = new combat.EventQueue();
		if (s_instance == this)
		{
			s_instance = null;
		}
	}
}
