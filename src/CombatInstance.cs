using UnityEngine;

/// <summary>
/// Root behaviour of the combat scene; the current phase is updated with it.
/// </summary>
public partial class CombatInstance : MonoBehaviour
{
	private static CombatInstance s_instance;

	/// <summary>
	/// Whether a combat scene is running.
	/// </summary>
	public static bool Active()
	{
		return s_instance != null;
	}

	protected virtual void Awake()
	{
		s_instance = this;
		awakeCore();
	}

	protected virtual void Update()
	{
		updateCore(Time.deltaTime);
	}

	protected virtual void OnDestroy()
	{
		destroyCore();
		if (s_instance == this)
		{
			s_instance = null;
		}
	}

	// The combat's AI thread and its event queue (CombatInstance.Core.cs).
	partial void awakeCore();
	partial void updateCore(float time);
	partial void destroyCore();
}
