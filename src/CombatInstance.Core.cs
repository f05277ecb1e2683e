using world;

public partial class CombatInstance
{
	private static combat.EventQueue s_eventQueue = new combat.EventQueue();
	private static AIProcess s_aiProcess;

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

	partial void awakeCore()
	{
		s_eventQueue = new combat.EventQueue();
		s_aiProcess = new AIProcess();
		s_aiProcess.init();
	}

	partial void updateCore(float time)
	{
		s_aiProcess.update(time);
		s_eventQueue.execute();
	}

	partial void destroyCore()
	{
		if (s_aiProcess != null)
		{
			s_aiProcess.deinit();
			s_aiProcess = null;
		}
		// Events left over from this fight are not run in the next.
		s_eventQueue = new combat.EventQueue();
	}
}
