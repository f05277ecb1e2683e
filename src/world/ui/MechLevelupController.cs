/*
 * Shows the screen that follows a mech upgrade. Show finds the first available mech with a pending
 * upgrade, or null, and Create builds the "UI/Game/RigUpgradeComplete" prefab with this controller
 * for that mech. Awake adds a blurred backdrop and hides hints. Start clears the layers, fills the
 * labels, poses the display mech, queues timed animation and sound callbacks, takes over the back
 * handler and fills the rung table. Closing restores the previous back handler, clears the pending
 * flag locally and through rpc, and destroys the object. OnDestroy then restores hints, disposes
 * the backdrop and resets the starting layer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using combat;
using Engine;
using settings;
using units;
using utils;

namespace world.ui
{
  public class MechLevelupController : MonoBehaviour
  {
    // Fields
    private Mech m_mech;

    private GameObject m_blurredBackground;

    private GameObject m_object;

    /// <summary>
    /// Holds the back handler that setOnBack returned in Start, restored in onClose.
    /// </summary>
    private ProcessManager.Callback m_onBackFurther;

    // Static methods

    public static void Create(Mech mech)
    {
      GameObject obj = NGUIUtils.Create("UI/Game/RigUpgradeComplete");

      MechLevelupController c = obj.AddComponent<MechLevelupController>();
      // Unity runs Start later than AddComponent, so m_mech is set before Start reads it.
      c.m_mech = mech; 
    }

    /// <summary>
    /// Only finds a mech and shows nothing. It returns the first mech in getAvailableMechs(true)
    /// order whose upgrade is pending, or null if there is none.
    /// </summary>
    public static Mech Show()
    {
      Player player = Player.getPlayer(UserSerialization.ELocation.Home);
      List<Mech> mechs = player.getAvailableMechs(true);

      foreach (Mech mech in mechs)
      {
        if (player.MechData.hasUpgradePending(mech.Id))
        {
          return mech;
        }
      }

      return null;
    }

    private void Awake()
    {
      Transform background = UnityUtils.getTransform(gameObject, "Panel");
      // The blur covers the main camera and is parented under "Panel" at depth 0. OnDestroy
      // disposes it.
      m_blurredBackground = UI.BlurredBackBufferDeferred.Create(null, new Camera[] { Camera.main });
      UI.BlurredBackBufferDeferred b = m_blurredBackground.GetComponent<UI.BlurredBackBufferDeferred>();
      b.Parent = background;
      b.Depth = 0;
      if (Hints.Instance != null)
      {
        Hints.Instance.show(false);
      }

    }

    private void Start()
    {
      // Clears the other layers before the upgrade screen is built.
      LayerManager.Current.removeAll();
      UIWidget anchorWidget = gameObject.GetComponent<UIWidget>();
      anchorWidget.SetAnchor(NGUIUtils.UiCam.transform);

      int level = m_mech.getLevel();

      NGUIUtils.setClick(gameObject, "Button Close", onClose);

      // Set header values 

      NGUIUtils.setLabel(gameObject, "Label Header",    Localizer.lookup("ui", "mechupgrade_header", Localizer.sub("value", m_mech.Template.Name)));
      NGUIUtils.setLabel(gameObject, "Label Subheader", Localizer.lookup("ui", "mechupgrade_subheader", Localizer.sub("value", m_mech.Template.Name)));
      NGUIUtils.setLabel(gameObject, "Label Level",     Localizer.lookup("ui", "mechupgrade_level", Localizer.sub("value", level.ToString())));

      // Shows the previous and the new level, e.g. level 3 gives 2 and 3.
      NGUIUtils.setLabel(gameObject, "Label LevelCurrent", Localizer.lookup("ui", "mechupgrade_progressLevel",  Localizer.sub("value", (level - 1).ToString())));
      NGUIUtils.setLabel(gameObject, "Label LevelReached", Localizer.lookup("ui", "mechupgrade_progressLevel",  Localizer.sub("value", level.ToString())));    

      NGUIUtils.setLabel(gameObject, "Label Body", m_mech.Template.Name);    
    
      // Create display object 

      Transform panel = UnityUtils.getTransform(gameObject, "RigObject");
      GameObject displayObj = units.UnitFactory.createDisplayMech(m_mech.Template, panel.gameObject, 200);
      UnityUtils.SetLayer(displayObj, NGUIUtils.LAYER_UI);
      displayObj.transform.position = Vector3.zero; 
      // Taller templates sit higher, e.g. UIHeight 1.5 gives y = -190. Abilities whose name starts
      // with "Dash" are lowered by another 150.
      displayObj.transform.localPosition = new Vector3(-245f, -340f + (m_mech.Template.UIHeight * 100f), -200f);
      displayObj.transform.localRotation = Quaternion.Euler(-10.5f, 160f, 5f);
      if (m_mech.Template.SpecialAbility.StartsWith("Dash"))
      {
        displayObj.transform.localPosition += new Vector3(0f, -150f, 0);
      }
      MechTemplate.applyLoadout(m_mech, displayObj, false);
      MechTemplate.switchToReflectiveShader(displayObj);
      m_object = displayObj;

      Transform back = UnityUtils.getTransform(gameObject, "Quad");
      SpecialAbilityTemplate ability = SpecialAbilityTemplate.getTemplate(m_mech.Template.SpecialAbility);

      // The backdrop LUT comes from the mech's special ability.
      UnityUtils.SetLUT(back.gameObject, ability.LUTIndex); 

      // After 0.75 s playAnim runs, and it schedules playSound 0.5 s later. Both check m_object
      // first.
      ProcessManager.instance.addCallback(0.75f, playAnim, displayObj);

      m_onBackFurther = ProcessManager.setOnBack(onBackButton);

      addRungs();   
      Engine.audio.AudioManager.Instance.queue("rigSplash", 0);   
    }

    private void OnDestroy()
    {
      // Skips the cleanup while the application is quitting.
      if (ProcessManager.ApplicationQuitting)
      {
        return;
      }

      if (combat.Hints.Instance != null)
      {
        combat.Hints.Instance.show(true);
      }
      UI.BlurredBackBufferDeferred.Dispose(m_blurredBackground);
      m_blurredBackground = null;
      WorldDispatcher.setStartingLayer();
    }

    private void Update()
    {
    }

    private void onBackButton(object data)
    {
      onClose();
    }

    private void onClose()
    {
      // Restores the earlier back handler before the object is destroyed.
      ProcessManager.setOnBack(m_onBackFurther);
      m_onBackFurther = null;
      Player player = Player.getPlayer(UserSerialization.ELocation.Home);
      player.MechData.setUpgradePending(m_mech.Id, false);
      rpc.Mechs.clearUpgradePending(m_mech.Id);
      Destroy(gameObject);
    }

    private void playAnim(object data)
    {
      if (m_object != null)
      {
        int id = m_object.GetInstanceID();
        units.states.StateDispatcher.instance.OnSetAnimation(id, MechAnimController.EMode.Chosen, true, true, -1f);
        units.states.StateDispatcher.instance.OnSetAnimation(id, MechAnimController.EMode.Selected, true, false, -1f);
        Engine.ProcessManager.instance.addCallback(0.5f, playSound, null);
      }
    }

    private void playSound(object data)
    {
      if (m_object != null)
      { 
        ContextMenuController.FlashSelect(m_object, null, true, false);
        Engine.audio.AudioManager.Instance.queue("hangarSelectForCombat", 0);
      }
    }

    /// <summary>
    /// Fills the "Table" children in order. Rung 0 shows the health gain over the parent template,
    /// e.g. BaseHealth 1200 against 1000 gives 20. Each slot then adds either one "unlocked" rung,
    /// if it unlocks at this level, or one "available" rung for each of its Levels that requires
    /// this level. The table must have at least as many children as rungs added, and the unused
    /// ones are hidden.
    /// </summary>
    private void addRungs()
    {
      Transform parent = UnityUtils.getTransform(gameObject, "Table");
      int level = m_mech.getLevel();
      int index = 0;

      // Find the parent rig (the one from which this one was upgraded)

      string id = m_mech.Template.Id;
      string parentId = UpgradeMatrix.getParent(id);
      MechTemplate parentTemplate = MechTemplate.getTemplate(parentId);
      float increase = (float)m_mech.Template.BaseHealth / parentTemplate.BaseHealth;

      // Add health message 
      addRung(parent, Localizer.lookup("ui", "mechupgrade_healthIncrease", Localizer.sub("value", Mathf.RoundToInt((increase * 100) - 100).ToString())), "ic_Defense", index); 
      index++;

      foreach (var slot in BalanceSettings.LoadoutSlots)
      {
        string name = Localizer.lookup("components", slot.Name);
        // The icon name is built from the localized slot name.
        string icon = "ic_" + name + "_Normal"; 

        if (slot.RequiredMechLevel == level)
        {
          addRung(parent, Localizer.lookup("ui", "mechupgrade_slotUnlocked", Localizer.sub("slot", name)), icon, index);
          index++;
        }
        else
        {
          // The first entry in slot.Levels is labelled with roman_2, the next with roman_3, and so
          // on.
          int i = 2;
          foreach (var l in slot.Levels)
          {
            if (l.RequiredMechLevel == level)
            {
              Dictionary<string, string> subs = new Dictionary<string, string>()
              {
                { "slot", name },
                { "level", Localizer.lookup("ui", "roman_" + i)}
              };

              addRung(parent, Localizer.lookup("ui", "mechupgrade_slotAvailable", subs), icon, index);
              index++;
            }
            i++;
          }
        }
      }

      // Disable all other rungs. 

      while (index < parent.childCount)
      {
        parent.GetChild(index).gameObject.SetActive(false);
        index++; 
      }
    }

    private void addRung(Transform parent, string label, string icon, int index)
    {
      Transform rung = parent.GetChild(index);
      NGUIUtils.setLabel(rung.gameObject, "Label Points", label);
      Transform obj = UnityUtils.getTransform(rung.gameObject, "Sprite Icon");
      UISprite sprite = obj.GetComponent<UISprite>();
      sprite.spriteName = icon;
    }

    public class Rung
    {
      public GameObject Obj;
      public float Source;
      public float Destination;
      public float Delay; 

      private float m_timeout;

      public Rung()
      {
      }

      public void update(float time)
      {
      }
    }
  }
}
