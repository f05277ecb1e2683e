using System.Collections.Generic;
using UnityEngine;
using combat;
using utils;

/// <summary>
/// The combat HUD: the abilities panel with one AbilityButton for each mech, by owner id. It sits
/// on the scene's HUD and is found or added there on first use. Changes of a button's status mark
/// the sprites dirty; they are shown again once a frame.
/// </summary>
public class CombatUI : MonoBehaviour
{
	private static CombatUI s_instance = null;

	public Dictionary<int, AbilityButton> AbilityButtonScripts = new Dictionary<int, AbilityButton>();
	public bool AbilitySpriteDirty = false;

	private GameObject m_abilities;
	private UIGrid m_abilityGrid;
	private int m_toggled = -1;

	public static CombatUI Instance
	{
		get
		{
			if (s_instance == null)
			{
				GameObject hud = GameObject.Find("HUD");
				s_instance = hud.GetComponent<CombatUI>();
				if (s_instance == null)
				{
					s_instance = hud.AddComponent<CombatUI>();
				}
			}
			return s_instance;
		}
	}

	public GameObject HUD
	{
		get { return gameObject; }
	}

	public GameObject Abilities
	{
		get
		{
			if (m_abilities == null)
			{
				m_abilities = UnityUtils.getTransform(gameObject, "Abilities").gameObject;
			}
			return m_abilities;
		}
	}

	public UIGrid AbilityGrid
	{
		get
		{
			if (m_abilityGrid == null)
			{
				m_abilityGrid = UnityUtils.getTransform(Abilities, "UI Grid").GetComponent<UIGrid>();
			}
			return m_abilityGrid;
		}
	}

	/// <summary>
	/// Makes the object the ability button of the owner's mech.
	/// </summary>
	public AbilityButton setAbilityButton(int ownerId, GameObject buttonObj)
	{
		AbilityButton button = buttonObj.GetComponent<AbilityButton>();
		if (button == null)
		{
			button = buttonObj.AddComponent<AbilityButton>();
		}
		AbilityButtonScripts[ownerId] = button;
		button.setToggle(ownerId == m_toggled);
		return button;
	}

	public void playAbilityChargeUp(int ownerId)
	{
		AbilityButton button;
		if (AbilityButtonScripts.TryGetValue(ownerId, out button))
		{
			button.playChargeUp();
		}
	}

	/// <summary>
	/// Shows the owner's ability as the one toggled on; -1 toggles all off.
	/// </summary>
	public void setAbilityToggle(int ownerId)
	{
		m_toggled = ownerId;
		foreach (KeyValuePair<int, AbilityButton> pair in AbilityButtonScripts)
		{
			pair.Value.setToggle(pair.Key == ownerId);
		}
	}

	private void Awake()
	{
		UI.UIDispatcher.Instance.OnShowHud += onShowHud;
	}

	// The fight's HUD shown again (the line-up launched, the tutorial's screens closed): with the
	// timer and the mechs' slots that the scout hid.
	private void onShowHud()
	{
		gameObject.SetActive(true);
		UnityUtils.getTransform(gameObject, "Timer").gameObject.SetActive(true);
		UnityUtils.getTransform(gameObject, "Mechs").gameObject.SetActive(true);
	}

	private void LateUpdate()
	{
		if (AbilitySpriteDirty)
		{
			AbilitySpriteDirty = false;
			foreach (AbilityButton button in AbilityButtonScripts.Values)
			{
				button.updateSprite();
			}
		}
	}

	private void OnDestroy()
	{
		UI.UIDispatcher.Instance.OnShowHud -= onShowHud;
		if (s_instance == this)
		{
			s_instance = null;
		}
		AbilityButtonScripts.Clear();
	}
}
