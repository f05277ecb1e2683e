using System.Collections.Generic;
using UnityEngine;
using Engine;
using settings;
using utils;

/// <summary>
/// The tracers and projectiles in flight. Each flies from its start to its end over its travel
/// time, following its target unit while that unit is a valid target (a blinking unit is not),
/// and is removed when it arrives. The damage is the weapons' business; this is what is seen.
/// </summary>
public class ProjectileManager : MonoBehaviour
{
	private class Projectile
	{
		public GameObject Object;
		public Vector3 Start;
		public Vector3 End;
		public int Target;
		public float Time;
		public float Duration;
	}

	private static ProjectileManager s_instance;
	private static HashSet<int> s_notValidated = new HashSet<int>();

	private List<Projectile> m_projectiles = new List<Projectile>();

	private static ProjectileManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				GameObject obj = new GameObject("ProjectileManager");
				s_instance = obj.AddComponent<ProjectileManager>();
			}
			return s_instance;
		}
	}

	/// <summary>
	/// Time a tracer of that projectile template takes from p1 to p2 at its speed; 0 (an instant
	/// hit) for an unknown template or one without speed.
	/// </summary>
	public static float GetTravelTime(string tracer, Vector3 p1, Vector3 p2)
	{
		ProjectileTemplate template;
		if (!ProjectileTemplate.Templates.TryGetValue(tracer, out template) || template.Speed <= 0f)
		{
			return 0f;
		}
		return Vector3.Distance(p1, p2) / template.Speed;
	}

	/// <summary>
	/// Loads a projectile's prefab ahead of the fight, so the first shot does not wait for it.
	/// </summary>
	public static void Touch(string template)
	{
		TemplateCache.getTemplate(template);
	}

	/// <summary>
	/// While a unit is not validated, projectiles fired at it no longer follow it.
	/// </summary>
	public static void SetValidateTarget(int id, bool validate)
	{
		if (validate)
		{
			s_notValidated.Remove(id);
		}
		else
		{
			s_notValidated.Add(id);
		}
	}

	/// <summary>
	/// A tracer of a projectile template (its prefab, at its speed).
	/// </summary>
	public static void Fire(string tracer, Vector3 start, Vector3 end, int target, int lutIndex)
	{
		ProjectileTemplate template;
		if (!ProjectileTemplate.Templates.TryGetValue(tracer, out template))
		{
			Engine.Logger.Crash("no projectile template " + tracer);
			return;
		}
		Fire(template.Template, start, end, target, GetTravelTime(tracer, start, end), lutIndex);
	}

	/// <summary>
	/// A projectile prefab that takes time seconds from start to end.
	/// </summary>
	public static void Fire(string prefab, Vector3 start, Vector3 end, int target, float time, int lutIndex)
	{
		GameObject template = TemplateCache.getTemplate(prefab);
		if (template == null)
		{
			return;
		}
		Projectile projectile = new Projectile();
		projectile.Object = (GameObject)Object.Instantiate(template, start, lookRotation(start, end));
		if (lutIndex != 0)
		{
			UnityUtils.SetLUT(projectile.Object, lutIndex);
		}
		projectile.Start = start;
		projectile.End = end;
		projectile.Target = target;
		projectile.Duration = time;
		Instance.m_projectiles.Add(projectile);
	}

	private void Update()
	{
		float dt = Time.deltaTime;
		for (int i = m_projectiles.Count - 1; i >= 0; --i)
		{
			Projectile projectile = m_projectiles[i];
			projectile.Time += dt;
			if (projectile.Target != 0 && !s_notValidated.Contains(projectile.Target))
			{
				ObjectManager.Store store = ObjectManager.instance.getStore(projectile.Target);
				if (store != null)
				{
					projectile.End = store.position + store.unitAi.BoundsCenter;
				}
			}
			float t = projectile.Duration > 0f ? projectile.Time / projectile.Duration : 1f;
			if (t >= 1f || projectile.Object == null)
			{
				if (projectile.Object != null)
				{
					Object.Destroy(projectile.Object);
				}
				m_projectiles.RemoveAt(i);
				continue;
			}
			projectile.Object.transform.position = Vector3.Lerp(projectile.Start, projectile.End, t);
			projectile.Object.transform.rotation = lookRotation(projectile.Start, projectile.End);
		}
	}

	private void OnDestroy()
	{
		if (s_instance == this)
		{
			s_instance = null;
		}
	}

	private static Quaternion lookRotation(Vector3 from, Vector3 to)
	{
		Vector3 direction = to - from;
		return direction.sqrMagnitude > 0f ? Quaternion.LookRotation(direction) : Quaternion.identity;
	}
}
