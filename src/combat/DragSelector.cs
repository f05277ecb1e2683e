using System.Collections.Generic;
using UnityEngine;
using Engine;
using combat;
using units;
using world;

/// <summary>
/// Picks the targets of one special ability while the player drags or taps. The targets go to
/// the ability when it is dispatched (SpecialAbilityDrag takes Targets), so dispose leaves them
/// alone; killTargets removes their markers when the ability is cancelled. Subclasses decide what
/// a touch selects; highlightTargets reports the objects that could be selected through
/// OnPotentialTarget.
/// </summary>
public class DragSelector
{
	public delegate void onPotentialTarget(GameObject obj, bool valid);

	/// <summary>
	/// Called with true for each object that becomes a potential target and with false when it
	/// stops being one.
	/// </summary>
	public onPotentialTarget OnPotentialTarget;

	/// <summary>
	/// Objects this far beyond the ability's range are still reported, so the player sees what a
	/// small move would bring into range.
	/// </summary>
	private const float HIGHLIGHT_MARGIN = 4f;

	protected int m_owner;
	protected Mech m_mech;
	protected Vector3 m_anchor;
	protected SpecialAbilityTemplate m_template;
	protected List<AbilityTarget> m_targets;
	protected int m_maxTargets;
	protected bool m_complete;

	private float m_abilityRangePlusRadius;
	private List<GameObject> m_highlighted;

	public DragSelector(int owner, Mech mech, Vector3 anchor, SpecialAbilityTemplate template)
	{
		m_owner = owner;
		m_mech = mech;
		m_anchor = anchor;
		m_template = template;
		m_targets = new List<AbilityTarget>();
		m_highlighted = new List<GameObject>();

		// Range and target count follow SpecialAbility: the template's values with the gear bonuses,
		// and the range measured from the owner's edge.
		Player player = Player.getPlayer(UserSerialization.ELocation.Home);
		m_abilityRangePlusRadius = ComponentUtils.abilityMaxRange(mech, template.MaxRange, player.MechData);
		ObjectManager.Store store = ObjectManager.instance.getStore(owner);
		if (store != null)
		{
			m_abilityRangePlusRadius += store.radius;
		}
		m_maxTargets = template.MaxTargets + ComponentUtils.abilityMaxTargetsAddition(mech, player.MechData);
	}

	public List<AbilityTarget> Targets
	{
		get { return m_targets; }
	}

	public float AbilityRangePlusRadius
	{
		get { return m_abilityRangePlusRadius; }
	}

	/// <summary>
	/// True once the selector has all it needs, so the ability can be dispatched without waiting
	/// for the end of the drag.
	/// </summary>
	public bool IsComplete
	{
		get { return m_complete; }
	}

	public virtual void updateFromTime(float time)
	{
	}

	public virtual void updateFromTouch(Vector3 screenPos, Vector3 groundPos)
	{
	}

	/// <summary>
	/// Last update before the targets are handed to the ability.
	/// </summary>
	public virtual void updateFromDispatch()
	{
	}

	public virtual bool validForDispatch()
	{
		return m_targets.Count > 0;
	}

	/// <summary>
	/// Reports the objects that joined or left the list of potential targets since the last call.
	/// </summary>
	public void highlightTargets()
	{
		List<GameObject> current = objectsForHightlight();
		for (int i = m_highlighted.Count - 1; i >= 0; --i)
		{
			GameObject obj = m_highlighted[i];
			if (obj == null || !current.Contains(obj))
			{
				m_highlighted.RemoveAt(i);
				if (obj != null && OnPotentialTarget != null)
				{
					OnPotentialTarget(obj, false);
				}
			}
		}
		foreach (GameObject obj in current)
		{
			if (obj != null && !m_highlighted.Contains(obj))
			{
				m_highlighted.Add(obj);
				if (OnPotentialTarget != null)
				{
					OnPotentialTarget(obj, true);
				}
			}
		}
	}

	/// <summary>
	/// The objects that this selector could pick: by default the valid targets in the ability's
	/// range or just beyond it.
	/// </summary>
	protected virtual List<GameObject> objectsForHightlight()
	{
		List<GameObject> list = new List<GameObject>();
		ObjectManager.Store ownerStore = ObjectManager.instance.getStore(m_owner);
		if (ownerStore == null)
		{
			return list;
		}
		foreach (GameObject obj in candidates())
		{
			if (obj == null)
			{
				continue;
			}
			ObjectManager.Store store = ObjectManager.instance.getStore(obj.GetInstanceID());
			if (store != null && isCandidate(store) && distanceToEdge(ownerStore.position, store) <= m_abilityRangePlusRadius + HIGHLIGHT_MARGIN)
			{
				list.Add(obj);
			}
		}
		return list;
	}

	/// <summary>
	/// The objects a touch can select: the enemy units and structures.
	/// </summary>
	protected virtual List<GameObject> candidates()
	{
		return ObjectManager.instance.CopyEnemyUnits();
	}

	/// <summary>
	/// Walls and units that are already destroyed cannot be targets.
	/// </summary>
	protected virtual bool isCandidate(ObjectManager.Store store)
	{
		return store.unitAi != null && !(store.unitAi is EnemyWallAI) && !ObjectManager.instance.destroyed(store.unitAi.gameObject.GetInstanceID());
	}

	/// <summary>
	/// XZ distance from pos to the target's edge, at least 0.
	/// </summary>
	protected static float distanceToEdge(Vector3 pos, ObjectManager.Store store)
	{
		Vector3 delta = store.position - pos;
		delta.y = 0;
		return Mathf.Max(delta.magnitude - store.radius, 0f);
	}

	protected AbilityTarget addTarget(int id, Vector3 position)
	{
		AbilityTarget target = new AbilityTarget();
		target.objId = id;
		target.position = position;
		target.create();
		m_targets.Add(target);
		return target;
	}

	/// <summary>
	/// Removes the markers of the targets held; used when the ability is not dispatched.
	/// </summary>
	public void killTargets()
	{
		foreach (AbilityTarget target in m_targets)
		{
			target.dispose();
		}
		m_targets.Clear();
	}

	public virtual void dispose()
	{
		m_highlighted.Clear();
		OnPotentialTarget = null;
	}
}
