using System.Collections.Generic;
using UnityEngine;

namespace world
{
	/// <summary>
	/// Keeps the animations named on the object's prefab (Animations) playing as lasting states,
	/// starting each again whenever it stops. An animation played by code once is taken off the
	/// list (remove), and then plays like any other.
	/// </summary>
	public class AnimationStateModule : MonoBehaviour
	{
		public List<string> Animations = new List<string>();

		public bool isPlaying(string anim)
		{
			return Animations.Contains(anim);
		}

		public void remove(string anim)
		{
			Animations.Remove(anim);
		}

		void Update()
		{
			Animation animation = gameObject.animation;
			if (animation == null)
			{
				return;
			}

			foreach (string anim in Animations)
			{
				if (animation[anim] != null && !animation.IsPlaying(anim))
				{
					animation.Play(anim);
				}
			}
		}
	}
}
