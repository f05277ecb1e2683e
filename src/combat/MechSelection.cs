/*
 * Keeps a HUD row of mech buttons in step with combat dispatcher events. Each added character gets
 * a Selection bound to a grid slot, but a reinforcement takes over the slot of the unit it maps to
 * through CombatState.ReinforcementMapping instead of adding a button. A removed character's entry
 * is swapped for a KilledSelection that greys the slot and ignores highlighting, while select and
 * deselect events toggle the slot's check sprite. The constructor subscribes to four dispatcher
 * events and dispose unsubscribes them, so dispose must run before the object is dropped.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using combat;
using settings;
using utils;
using world;

namespace combat
{
  public class MechSelection
  {
    private List<Selection> m_selections;
    private Transform m_mechs;
    private UITable m_uiGrid;

    public MechSelection()
    {
      m_mechs = UnityUtils.getTransform(NGUIUtils.HUD, "Mechs");
      m_uiGrid = m_mechs.GetComponentInChildren<UITable>();

      m_selections = new List<Selection>();

      CombatDispatcher.instance.OnCharacterAdded += onCharacterAdded;
      CombatDispatcher.instance.OnCharacterRemoved += onCharacterRemoved;
      CombatDispatcher.instance.OnCharacterSelected += onCharacterSelected;
      CombatDispatcher.instance.OnCharacterDeselected += onCharacterDeselected;
    }

    public void dispose()
    {
      CombatDispatcher.instance.OnCharacterAdded -= onCharacterAdded;
      CombatDispatcher.instance.OnCharacterRemoved -= onCharacterRemoved;
      CombatDispatcher.instance.OnCharacterSelected -= onCharacterSelected;
      CombatDispatcher.instance.OnCharacterDeselected -= onCharacterDeselected;

      foreach (Selection obj in m_selections)
      {
        obj.dispose();
      }
      m_selections.Clear();
      m_selections = null;
    }

    /// <summary>
    /// With one or no entries the whole panel is hidden whatever val is, and the grid is switched
    /// off as well.
    /// </summary>
    public void active(bool val)
    {
      if (m_selections.Count <= 1)
      {
        // Disable selection if only 1 unit on map.
        val = false;
        m_uiGrid.gameObject.SetActive(false);
      }
      m_mechs.gameObject.SetActive(val);
    }

    /// <summary>
    /// data must be a GameObject carrying a PlayerAI, whose instance ID becomes the Selection Id
    /// used by later events.
    /// </summary>
    private void onCharacterAdded(object data)
    {
      GameObject go = data as GameObject;
      PlayerAI ai = go.GetComponent<PlayerAI>();

      Selection sel = new Selection();
      sel.Mech = ai.Mech;
      sel.Id = go.GetInstanceID();

      // This is for syncing reinforcements.  We don't want extra buttons on the UI, so we keep track
      // of which reinforcement ID belongs to which button and hide the reinforcements.  Reinforcing adds
      // these IDs to existing buttons in the UI.
      if (ai.Reinforcement)
      {
        // The mapping gives the instance ID of the unit whose button this reinforcement inherits;
        // the new Selection replaces that entry in place, so the old ID is no longer found
        // afterwards.
        int origId = CombatState.instance.ReinforcementMapping[go.GetInstanceID()];
        Selection origSel = getSelection(origId);
        int origIndex = getIndex(origId);
        sel.Slot = origSel.Slot;
        m_selections[origIndex] = sel;
      }
      else
      {
        m_selections.Add(sel);

        // With a grid holding one child, the first selection reuses that child and each later one
        // copies child 0 as a new slot.
        if (m_selections.Count > m_uiGrid.transform.childCount)
        {
          sel.Slot = UnityUtils.copy(m_uiGrid.transform.GetChild(0).gameObject);
        }
        else
        {
          sel.Slot = m_uiGrid.transform.GetChild(m_uiGrid.transform.childCount - 1).gameObject;
        }

      }


      Transform mechSprite = UnityUtils.getTransform(sel.Slot, "Sprite Mech");
      UITexture texture = mechSprite.GetComponent<UITexture>();
      texture.mainTexture = sel.Mech.getPortrait();

      // init reads Slot and Mech, so it runs only after both are set.
      sel.init(ai.Reinforcement);

      m_uiGrid.Reposition();
    }

    private void onCharacterRemoved(object data)
    {
      // data here is the character's instance ID as an int; unknown IDs are ignored.
      Selection sel = getSelection((int)data);
      if (sel != null)
      {
        // Swap the information with a KilledSelection instance to turn off interactivity.
        int index = getIndex((int)data);
        // The KilledSelection keeps Slot, Check and Id, so getSelection still finds it and later
        // deselects become no-ops.
        m_selections[index] = new KilledSelection(sel.Slot, sel.Check, sel.Id);
      }
    }

    private void onCharacterSelected(object data)
    {
      Selection sel = getSelection((int)data);
      sel.highlight(true);
    }

    private void onCharacterDeselected(object data)
    {
      Selection sel = getSelection((int)data);
      if (sel != null)
      {
        sel.highlight(false);
      }
    }

    /// <summary>
    /// Entries whose Slot is null, as after dispose, are skipped; returns null on no match.
    /// </summary>
    private Selection getSelection(int id)
    {
      foreach (Selection s in m_selections)
      {
        if (s.Id == id && s.Slot != null)
        {
          return s;
        }
      }
      return null;
    }

    /// <summary>
    /// Same match rule as getSelection, returning the list position or -1.
    /// </summary>
    private int getIndex(int id)
    {
      int index = 0;
      foreach (Selection s in m_selections)
      {
        if (s.Id == id && s.Slot != null)
        {
          return index;
        }
        index++;
      }
      return -1;
    }

    private class Selection
    {
      public Mech Mech;
      public GameObject Slot;
      public GameObject Check;

      public int Id;

      public Selection() { }

      /// <summary>
      /// Also resets a reused slot: a reinforcement may inherit a killed slot, so the level label
      /// is shown again and FX_Disabled hidden.
      /// </summary>
      public void init(bool reinforcement)
      {
        UIButton uiButton = Slot.GetComponent<UIButton>();
        // Buttons respond to clicks only in Play mode; in other modes the button component is
        // disabled.
        if (CombatState.Mode == CombatState.EMode.Play)
        {
          uiButton.enabled = true;
          NGUIUtils.setClick(Slot, onClicked, true);
        }
        else
        {
          uiButton.enabled = false;
        }

        Check = UnityUtils.getTransform(Slot, "Sprite Checked").gameObject;

        Transform t = UnityUtils.getTransform(Slot, "Label Level");
        t.gameObject.SetActive(true);

        t = UnityUtils.getTransform(Slot, "FX_Disabled");
        t.gameObject.SetActive(false);

        int expLevel = Mech.getLevel();
        NGUIUtils.setLabel(Slot, "Label Level", expLevel.ToString());

        // Clears any check mark left on the inherited slot.
        if (reinforcement)
        {
          highlight(false);
        }
      }

      public virtual void highlight(bool val)
      {
        Check.SetActive(val);
      }

      public void dispose()
      {
        Mech = null;
        Slot = null;
        Check = null;
      }

      /// <summary>
      /// Units that StateDispatcher reports as reinforcements raise OnCharacterReinforcement;
      /// others raise OnCharacterSelect, each only if a handler is attached.
      /// </summary>
      private void onClicked()
      {
        if (CombatDispatcher.instance.OnCharacterReinforcement != null &&
          units.states.StateDispatcher.isReinforcement(Id))
        {
          CombatDispatcher.instance.OnCharacterReinforcement(Id);
        }
        else if (CombatDispatcher.instance.OnCharacterSelect != null)
        {
          CombatDispatcher.instance.OnCharacterSelect(Id);
        }
      }
    }

    private class KilledSelection : Selection
    {
      public KilledSelection(GameObject slot, GameObject check, int id)
        : base()
      {
        Slot = slot;
        Check = check;
        Id = id;

        // Puts the slot in its disabled look and turns off the button; Mech is cleared since no
        // portrait or level is drawn for it.
        Check.SetActive(false);

        Transform t = UnityUtils.getTransform(Slot, "FX_Disabled");
        t.gameObject.SetActive(true);

        t = UnityUtils.getTransform(Slot, "Label Level");
        t.gameObject.SetActive(false);

        UIButton uiButton = Slot.GetComponent<UIButton>();
        uiButton.enabled = false;

        Mech = null;
      }

      public override void highlight(bool val) { }
    }
  }
}
