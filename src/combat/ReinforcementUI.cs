/*
 * Shows up to three waiting reinforcement mechs and lets the player pick the next one. init fills
 * slots "Unit 30", "Unit 20", "Unit 10" in order with the mechs whose flag in
 * CombatState.ReinforcementState is set; only the first is an ActiveRig that takes clicks and can
 * flash. A click goes through clicked, which turns the mech's string Id into a game instance ID
 * recorded by onPlayerUnitAdded and raises OnCharacterReinforcement. When a reinforcement happens,
 * the queue shifts forward by copying mechs down the rigs and dropping the last one. The
 * constructor only hides the panel; init subscribes to the events and dispose unsubscribes them.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using combat;
using settings;
using utils;
using world;
using units.states;



namespace combat
{

  public class ReinforcementUI
  {
    // This is a utility class.
    private class Rig
    {
      protected ReinforcementUI m_ui;
      protected GameObject m_slot;
      protected Transform m_check;
      protected Mech m_mech;

      public Rig(Transform slot, Mech mech, ReinforcementUI ui)
      {
        m_ui = ui;
        m_mech = mech;
        m_slot = slot.gameObject;
        m_check = UnityUtils.getTransform(m_slot, "Sprite Checked");

        updateFromMech();
      }

      /// <summary>
      /// Only the mech moves between rigs; each rig keeps its slot and its Active or Inactive kind,
      /// so slot 0 stays the clickable one after a shift.
      /// </summary>
      public void copy(Rig other)
      {
        m_mech = other.m_mech;
        updateFromMech();
      }

      public void deactivate()
      {
        m_slot.SetActive(false);
      }

      public virtual void cancel() { }
      public virtual void flash(bool enable) { }

      private void updateFromMech()
      {
        Transform mechSprite = UnityUtils.getTransform(m_slot, "Sprite Mech");
        UITexture texture = mechSprite.GetComponent<UITexture>();
        texture.mainTexture = m_mech.getPortrait();

        // Level comes from UpgradeMatrix keyed by the mech template's Id.
        int expLevel = settings.UpgradeMatrix.getLevel(m_mech.Template.Id);
        NGUIUtils.setLabel(m_slot, "Label Level", expLevel.ToString());

        mechSprite = UnityUtils.getTransform(m_slot, "Progress Bar");
        // With POWER_CELLS on, the health bar is hidden; otherwise it shows the home player's
        // stored health percent for this mech.
        if (ClientSettings.POWER_CELLS)
        {
          mechSprite.gameObject.SetActive(false);
        }
        else
        {
          Player p = Player.getPlayer(UserSerialization.ELocation.Home);
          UISlider progress = mechSprite.GetComponent<UISlider>();
          progress.value = p.MechData.getHealthPercent(m_mech.Id);
        }
        if (m_check != null)
        {
          m_check.gameObject.SetActive(false);
        }
      }
    }


    private class ActiveRig : Rig
    {
      private Transform m_flash;

      public ActiveRig(Transform slot, Mech mech, ReinforcementUI ui)
        : base(slot, mech, ui)
      {
        NGUIUtils.setClick(slot.gameObject, onClicked, true);

        m_flash = UnityUtils.getTransform(m_slot, "ChargeUp");
        flash(false);
      }

      public override void cancel()
      {
        base.cancel();
        m_check.gameObject.SetActive(false);
      }

      public override void flash(bool enable)
      {
        m_flash.gameObject.SetActive(enable);
      }

      /// <summary>
      /// Passing !activeSelf makes the click a toggle request; the check is set only when clicked
      /// accepts a selection, and is cleared only by cancel or updateFromMech.
      /// </summary>
      private void onClicked()
      {
        if (m_ui.clicked(m_mech.Id, !m_check.gameObject.activeSelf))
        {
          m_check.gameObject.SetActive(true);
        }
      }
    }

    private class InactiveRig : Rig
    {
      public InactiveRig(Transform slot, Mech mech, ReinforcementUI ui)
        : base(slot, mech, ui)
      {
      }
    }

    private List<Rig> m_rigs;
    private Dictionary<string, int> m_idMap;
    private Transform m_parent;

    public ReinforcementUI(Transform parent)
    {
      m_parent = parent;
      parent.gameObject.SetActive(false);
      m_rigs = new List<Rig>(3);
      m_idMap = new Dictionary<string, int>();
    }

    public void init()
    {
      Transform[] slots = new Transform[3]{
        UnityUtils.getTransform(m_parent.gameObject, "Unit 30"),
        UnityUtils.getTransform(m_parent.gameObject, "Unit 20"),
        UnityUtils.getTransform(m_parent.gameObject, "Unit 10")
      };

      Engine.ObjectManager.instance.OnPlayerUnitAdded += onPlayerUnitAdded;
      StateDispatcher.instance.OnReinforce += onReinforce;
      StateDispatcher.instance.OnReinforceCancel += onReinforceCancel;
      StateDispatcher.instance.OnMechKilled += onMechKilled;

      // i indexes CombatState.Mechs in step with ReinforcementState, while filled counts slots
      // used; e.g. flags false, true, true put mechs 1 and 2 into "Unit 30" and "Unit 20".
      int i = 0, filled = 0;
      foreach (Mech mech in CombatState.Mechs)
      {
        if (CombatState.ReinforcementState[i])
        {
          // Only activate the first one for interactivity.
          if (filled == 0)
          {
            m_rigs.Add(new ActiveRig(slots[filled], mech, this));
          }
          else
          {
            m_rigs.Add(new InactiveRig(slots[filled], mech, this));
          }
          filled++;
        }
        i++;
      }

      if (filled > 0)
      {
        m_parent.gameObject.SetActive(true);
      }

      // Slots past the last filled one are hidden.
      for (i = filled; i < 3; i++)
      {
        slots[i].gameObject.SetActive(false);
      }
    }

    public void dispose()
    {
      Engine.ObjectManager.instance.OnPlayerUnitAdded -= onPlayerUnitAdded;
      StateDispatcher.instance.OnReinforce -= onReinforce;
      StateDispatcher.instance.OnReinforceCancel -= onReinforceCancel;
      StateDispatcher.instance.OnMechKilled -= onMechKilled;

      m_rigs = null;
      m_parent = null;
    }

    public void active(bool enable)
    {
      if (m_rigs.Count > 0)
      {
        m_parent.gameObject.SetActive(enable);
      }
    }

    private void onPlayerUnitAdded(object objData)
    {
      GameObject go = objData as GameObject;
      UnitAI unit = go.GetComponent<UnitAI>();
      if (unit is PlayerAI)
      {
        // Records which game object each player mech became, keyed by the mech's Id, for clicked
        // to look up.
        m_idMap[(unit as PlayerAI).Mech.Id] = go.GetInstanceID();
      }
    }

    private void onReinforce(int id, object data)
    {
      // Example with three rigs: rig 0 takes rig 1's mech, rig 1 takes rig 2's, then rig 2's slot
      // is hidden and removed, leaving two.
      int lastRig = m_rigs.Count - 1;
      for (int i = 0; i < lastRig; i++)
      {
        m_rigs[i].copy(m_rigs[i + 1]);
      }
      m_rigs[0].flash(false);
      m_rigs[lastRig].deactivate();
      m_rigs.RemoveAt(lastRig);
    }

    private void onReinforceCancel(int id, string data)
    {
      foreach (var rig in m_rigs)
      {
        rig.cancel();
      }
    }

    private void onMechKilled(int id, ref object data)
    {
      if (m_rigs.Count > 0)
      {
        // Lights the ChargeUp object on the front rig; it goes off on reinforce or when a
        // reinforcement is selected.
        m_rigs[0].flash(true);
      }
    }

    /// <summary>
    /// Returns true only when a selection was made; deselecting sends -1 and still returns false.
    /// IDs missing from m_idMap are logged through Logger.Crash and refused, and IDs absent from
    /// ReinforcementMapping are ignored.
    /// </summary>
    private bool clicked(string id, bool enable)
    {
      if (!m_idMap.ContainsKey(id))
      {
        Logger.Crash("m_idMap not contain key=" + id);
        return false;
      }

      int gameId = m_idMap[id];
      if (CombatState.instance.ReinforcementMapping.ContainsKey(gameId))
      {
        if (enable)
        {
          m_rigs[0].flash(false);
          Engine.audio.AudioManager.Instance.queue("reinforceSelect");
          CombatDispatcher.instance.OnCharacterReinforcement(gameId);
          return true;
        }
        else
        {
          CombatDispatcher.instance.OnCharacterReinforcement(-1);
        }
      }
      return false;
    }
  }
}
