using UnityEngine;
using utils;

namespace units
{
	/// <summary>
	/// The builder drone made by UnitFactory.CreateBuilder: it hovers where it was made and plays
	/// its work animation.
	/// </summary>
	public class BuilderModule : MonoBehaviour
	{
		private const string WORK_ANIMATION = "Build";

		void Start()
		{
			useGUILayout = false;
			UnityUtils.playAnimation(gameObject, WORK_ANIMATION);
		}
	}
}
