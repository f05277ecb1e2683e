/*
 * Uses one BarrelRecoils object, made on the first addRecoil, to hold the barrels still in recoil
 * and move them each frame. addRecoil pushes a barrel back at once and adds it to the list, or
 * restarts the entry it already has. Update advances each entry's time, places the barrel between
 * kicked and home, and drops entries that finish or whose barrel is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace combat
{
	/// <summary>
	/// The barrels kicked back by a shot: each jumps back along its local z and slides home to its
	/// original position over the recoil time. A barrel that fires again restarts its kick.
	/// </summary>
	public class BarrelRecoils : MonoBehaviour
	{
		private const float RECOIL_DISTANCE = 0.3f;

		private class Recoil
		{
			public Transform Barrel;
			public Vector3 Original;
			public float Time;
			public float Duration;
		}

		private static BarrelRecoils s_instance;

		private List<Recoil> m_recoils = new List<Recoil>();

		public static void addRecoil(Transform barrel, Vector3 original, float time)
		{
			if (barrel == null || time <= 0f)
			{
				return;
			}
			if (s_instance == null)
			{
				s_instance = new GameObject("BarrelRecoils").AddComponent<BarrelRecoils>();
			}
			foreach (Recoil existing in s_instance.m_recoils)
			{
				if (existing.Barrel == barrel)
				{
					existing.Time = 0f;
					existing.Duration = time;
					// A repeat kick keeps the stored original, so a barrel still sliding home
					// doesn't take its current position as home.
					barrel.localPosition = kicked(existing.Original, 0f);
					return;
				}
			}
			Recoil recoil = new Recoil();
			recoil.Barrel = barrel;
			recoil.Original = original;
			recoil.Duration = time;
			barrel.localPosition = kicked(original, 0f);
			s_instance.m_recoils.Add(recoil);
		}

		/// <summary>
		/// The offset shrinks linearly: at t 0.5 the barrel sits 0.15 behind its original.
		/// </summary>
		private static Vector3 kicked(Vector3 original, float t)
		{
			return original + Vector3.back * (RECOIL_DISTANCE * (1f - t));
		}

		private void Update()
		{
			// Walking backwards lets RemoveAt drop entries without skipping any.
			for (int i = m_recoils.Count - 1; i >= 0; --i)
			{
				Recoil recoil = m_recoils[i];
				if (recoil.Barrel == null)
				{
					m_recoils.RemoveAt(i);
					continue;
				}
				recoil.Time += Time.deltaTime;
				float t = Mathf.Clamp01(recoil.Time / recoil.Duration);
				recoil.Barrel.localPosition = kicked(recoil.Original, t);
				if (t >= 1f)
				{
					m_recoils.RemoveAt(i);
				}
			}
		}

		private void OnDestroy()
		{
			if (s_instance == this)
			{
				s_instance = null;
			}
		}
	}
}
