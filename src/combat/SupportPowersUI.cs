/*
 * Builds the combat bar of support powers and tracks their use. addPowers makes one PowerUI per
 * distinct ready template from the home player's power data, with the duplicate count as its
 * quantity. At most one power is checked at a time: clicking a power toggles it through
 * OnPowerToggled, and selecting a character or reinforcement, toggling an ability or triggering a
 * power clears every check. A triggered power loses one use and starts its cooldown, which
 * update(time) counts down, so update must be called every frame. The panel stays hidden until
 * OnCombatStart, and is shown then only if at least one power exists.
 */
using System.Collections.Generic;

using UnityEngine;

using combat;
using settings;
using utils;
using world;

namespace combat
{
  public class SupportPowersUI
  {
    /// <summary>
    /// One power button with its check mark, radial cooldown timer, quantity label and ready tween.
    /// </summary>
    private class PowerUI
    {
      private GameObject m_parent;
      private GameObject m_check;
      private SupportPowersUI m_ui;
      private UISprite m_timer;
      private UIPlayTween m_ready;
      private Transform m_spriteIcon;

      private PowerTemplate m_template;
      private float m_timeout;
      private int m_count;

      public PowerUI(GameObject parent, SupportPowersUI ui, PowerTemplate template, int count, bool interactable)
      {
        m_parent = parent;
        m_ui = ui;
        m_template = template;
        m_timeout = 0;
        m_count = count;

        Transform t = UnityUtils.getTransform(parent, "Sprite Checked");
        m_check = t.gameObject;
        check(false);

        t = UnityUtils.getTransform(parent, "RadialTimer");
        m_timer = t.gameObject.GetComponent<UISprite>();

        m_spriteIcon = UnityUtils.getTransform(parent, "Sprite Icon");
        UISprite uiSprite = m_spriteIcon.GetComponent<UISprite>();
        uiSprite.spriteName = m_template.Icon;

        UIButton btn = m_spriteIcon.GetComponent<UIButton>();
        btn.normalSprite = m_template.Icon;
        // The disabled sprite name is the icon name plus "_Disabled", shown once the power runs
        // out.
        btn.disabledSprite = m_template.Icon + "_Disabled";

        if (interactable)
        {
          NGUIUtils.setClick(m_spriteIcon.gameObject, onClicked, true);
        }
        NGUIUtils.setLabel(m_parent, "Label Quantity", m_count.ToString());

        t = UnityUtils.getTransform(parent, "ChargeUp");
        m_ready = t.GetComponent<UIPlayTween>();
      }

      public void dispose()
      {
        m_parent = null;
        m_check = null;
        m_ui = null;
        m_timer = null;
        m_template = null;
        m_ready = null;
      }

      public void onClicked()
      {
        // Clicks are ignored while cooling down; m_timeout is set back to exactly 0 when the
        // cooldown ends.
        if (m_timeout == 0)
        {
          bool old = m_check.activeSelf;

          if (CombatDispatcher.instance.OnPowerToggled == null)
          {
            Logger.Crash("OnPowerToggled not handled at this point");
            return;
          }

          // If the power was checked, the click unchecks it and sends null; otherwise it sends
          // this template and makes it the only checked power.
          CombatDispatcher.instance.OnPowerToggled((old) ? null : m_template);
          m_ui.check((old) ? null : this);

          if (!old)
          {
            Engine.audio.AudioManager.Instance.queue("powerSelect");
          }
        }
      }

      public void check(bool val)
      {
        m_check.SetActive(val);
      }

      public bool hasId(string id)
      {
        return m_template.Id == id;
      }

      public void triggered()
      {
        m_count--;
        CombatState.instance.PowersUsed.Add(m_template.Id);

        // At zero uses the button is disabled and the timer and quantity label hidden; otherwise
        // the cooldown starts with a full timer.
        if (m_count == 0)
        {
          UIButton button = m_spriteIcon.GetComponent<UIButton>();
          button.isEnabled = false;
          m_timer.gameObject.SetActive(false);

          Transform t = UnityUtils.getTransform(m_parent, "Label Quantity");
          t.gameObject.SetActive(false);
        }
        else
        {
          m_timeout = m_template.Cooldown;
          m_timer.fillAmount = 1;
          NGUIUtils.setLabel(m_parent, "Label Quantity", m_count.ToString());
        }
      }

      public void update(float time)
      {
        // Example: Cooldown 10 and an update(2.5) leave 7.5 s and a fill of 0.75; once the time
        // reaches zero the ready tween plays and the fill is 0.
        if (m_timeout > 0 && m_count > 0)
        {
          m_timeout -= time;

          if (m_timeout <= 0)
          {
            m_ready.Play(true);
            m_timeout = 0;
          }
          m_timer.fillAmount = m_timeout / m_template.Cooldown;
        }
      }
    }

    private List<PowerUI> m_powers;
    private GameObject m_parent;

    public SupportPowersUI(GameObject parent, bool interactable)
    {
      m_parent = parent;
      m_powers = new List<PowerUI>();

      CombatDispatcher.instance.OnCombatStart += onCombatStart;
      CombatDispatcher.instance.OnCharacterSelect += onCharacterSelect;
      CombatDispatcher.instance.OnCharacterReinforcement += onCharacterReinforcement;
      CombatDispatcher.instance.OnPowerTriggered += onPowerTriggered;
      CombatDispatcher.instance.OnAbilityToggled += onAbilityToggled;

      addPowers(interactable);

      m_parent.SetActive(false);
    }

    public void dispose()
    {
      CombatDispatcher.instance.OnCombatStart -= onCombatStart;
      CombatDispatcher.instance.OnCharacterSelect -= onCharacterSelect;
      CombatDispatcher.instance.OnCharacterReinforcement -= onCharacterReinforcement;
      CombatDispatcher.instance.OnPowerTriggered -= onPowerTriggered;
      CombatDispatcher.instance.OnAbilityToggled -= onAbilityToggled;

      foreach (PowerUI power in m_powers)
      {
        power.dispose();
      }
      m_parent = null;
      m_powers = null;
    }

    public void update(float time)
    {
      foreach (PowerUI power in m_powers)
      {
        power.update(time);
      }
    }

    private void addPowers(bool interactable)
    {
      Transform t = UnityUtils.getTransform(m_parent, "Grid");

      Player player = Player.getPlayer(UserSerialization.ELocation.Home);
      // Each ready template appears once per use, so templates A, A, B give A a quantity of 2 and
      // B of 1.
      List<PowerTemplate> templates = player.PowersData.getReadyTemplates(interactable);
      Dictionary<string, int> ids = new Dictionary<string, int>();
      foreach (var template in templates)
      {
        if (!ids.ContainsKey(template.Id))
        {
          ids[template.Id] = 1;
        }
        else
        {
          ids[template.Id]++;
        }
      }

      // Copying child 0 ids.Count - 1 times gives one slot per distinct power when the grid starts
      // with one child; with no powers nothing is copied.
      int count = ids.Count - 1;
      int i = 0;

      for (i = 0; i < count; i++)
      {
        UnityUtils.copy(t.GetChild(0).gameObject);
      }

      i = 0;
      foreach (KeyValuePair<string, int> kv in ids)
      {
        PowerTemplate power = PowerTemplate.PowerTemplates[kv.Key];
        // Child i receives the i-th power in dictionary enumeration order.
        Transform power_info = t.transform.GetChild(i);
        PowerUI powerUI = new PowerUI(power_info.gameObject, this, power, kv.Value, interactable);
        m_powers.Add(powerUI);
        i++;
      }
    }

    private void onCombatStart()
    {
      if (m_powers.Count > 0)
      {
        m_parent.SetActive(true);
      }
    }

    private void onCharacterSelect(object data)
    {
      check(null);
    }

    private void onCharacterReinforcement(object data)
    {
      check(null);
    }

    private void onPowerTriggered(string id, object data)
    {
      // powers are not toggleable, so take them down.
      check(null);

      PowerUI p = getPower(id);

      if (p != null)
      {
        p.triggered();
      }
    }

    private void onAbilityToggled(int id, object data)
    {
      // powers are not toggleable, so take them down.
      check(null);
    }

    /// <summary>
    /// Passing null unchecks all; passing a PowerUI leaves only that one checked.
    /// </summary>
    private void check(PowerUI power)
    {
      foreach (PowerUI p in m_powers)
      {
        p.check(p == power);
      }
    }

    /// <summary>
    /// Matches by template Id; an unknown id returns null, so onPowerTriggered then only clears
    /// checks.
    /// </summary>
    private PowerUI getPower(string id)
    {
      foreach (PowerUI p in m_powers)
      {
        if (p.hasId(id))
        {
          return p;
        }
      }
      return null;
    }
  }
}
