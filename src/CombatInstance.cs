using UnityEngine;

/// <summary>
/// Root behaviour of the combat scene; the current phase is updated with it.
/// </summary>
public class CombatInstance : MonoBehaviour
{
}
