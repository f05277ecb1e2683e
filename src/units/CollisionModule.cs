using UnityEngine;

namespace units
{
	/// <summary>
	/// Makes an enemy unit take part in collisions: it gets a kinematic rigidbody (moved by the
	/// AI, not by the physics), which the object manager reads when it switches collisions
	/// between units on and off.
	/// </summary>
	public class CollisionModule : MonoBehaviour
	{
		public static void addModule(GameObject obj)
		{
			if (obj.GetComponent<CollisionModule>() == null)
			{
				obj.AddComponent<CollisionModule>();
			}
		}

		void Awake()
		{
			useGUILayout = false;
			Rigidbody body = gameObject.GetComponent<Rigidbody>();
			if (body == null)
			{
				body = gameObject.AddComponent<Rigidbody>();
			}
			body.isKinematic = true;
			body.useGravity = false;
		}
	}
}
