using UnityEngine;

/// <summary>
/// Removes its object once Timeout seconds have passed (a short-lived highlight or effect).
/// </summary>
public class TimedDie : MonoBehaviour
{
	public float Timeout = 1f;

	void Update()
	{
		Timeout -= Time.deltaTime;
		if (Timeout <= 0f)
		{
			Destroy(gameObject);
		}
	}
}
