/*
 * Shows an info popup for a mech template. It has three stat bars and a rotating display mech that
 * cycles through four animations. The model's loadout comes from the Mech if one was given, then
 * from the loadout array, and otherwise the bare template is shown. update rotates the model and
 * counts m_timeout down. When the timer runs out, playNextAnim advances the cycle and returns the
 * duration for the new timer.
 */
using UnityEngine;
using Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using settings;
using units;
using utils;

namespace world.ui
{
  public class MechTemplateInfoLayer : InfoLayer
  {
    private List<GameObject> m_displayObjects;
    private MechTemplate m_mechTemplate; 
    private ObjectLocalRotator m_rotator;
    private Anim[] m_anims;
    private string[] m_loadout;

    private int m_currentAnim;
    private float m_timeout;

    protected Mech m_mech;

    /// <summary>
    /// The rotator and the model list are created here. The model itself is built in init.
    /// </summary>
    public MechTemplateInfoLayer(Mech mech, MechTemplate template, string[] loadout, GameObject target) : base(template.Name, template.Desc, template.Info, NGUIUtils.LAYER_FOREGROUND, target)
    {
      m_mech = mech; 
      m_loadout = loadout; 
      m_mechTemplate = template;
      m_rotator = new ObjectLocalRotator();
      m_rotator.SIMPLE_ROTATE = true; 
      m_displayObjects = new List<GameObject>();
    }

    protected override InfoController getController(GameObject popup)
    {
      MechInfoController c = popup.AddComponent<MechInfoController>();
      c.setLayer(Layer);
      return c;
    }

    public override void init()
    {
      base.init();
      setBars(); 
      NGUIUtils.enableItemCamera(true, true);
      Transform panel = utils.UnityUtils.getTransform(Screen, "Info Panel");
      m_anims = new Anim[]
      {
        new Anim(MechAnimController.EMode.Idle, 5f),
        new Anim(MechAnimController.EMode.Move, 5f),
        new Anim(MechAnimController.EMode.Shoot, 3f), 
        new Anim(MechAnimController.EMode.Ability, 3f)
      };

      float ox = -280f;
      float oy = -120f;
      float oz = -40f;

      GameObject displayObj = units.UnitFactory.createDisplayMech(m_mechTemplate, panel.gameObject, m_mechTemplate.DisplayScale);
      utils.UnityUtils.SetLayer(displayObj, NGUIUtils.LAYER_WINDOW);
      displayObj.transform.localPosition = new Vector3(ox, oy, oz);
      displayObj.transform.localRotation = Quaternion.Euler(20, 180, 0f);
      // The Mech takes priority over the loadout array, which takes priority over the bare
      // template.
      if (m_mech != null)
      {
        MechTemplate.applyLoadout(m_mech, displayObj, false);
      }
      else if (m_loadout != null)
      {
        MechTemplate.applyLoadout(m_loadout, m_mechTemplate, displayObj, null);
      }
      else
      {
        MechTemplate.updateDisplayObject(m_mechTemplate, displayObj);
      }

      MechTemplate.switchToReflectiveShader(displayObj);
      m_displayObjects.Add(displayObj);

      // The cycle starts at a random animation, and the first switch comes after 5 s.
      m_currentAnim = UnityEngine.Random.Range(0, m_anims.Length);
      m_timeout = 5f;
    }

    /// <summary>
    /// Turns off the static RANDOMISE_IDLE flag and sends the current and the following animation
    /// with different flags. It then advances the index with wrap-around and returns the following
    /// animation's seconds. For example, from index 3 (Ability) it moves to 0 and returns Idle's 5
    /// s.
    /// </summary>
    private float playNextAnim()
    {
      MechAnimController.RANDOMISE_IDLE = false;
      Anim animToPlay = m_anims[m_currentAnim];
      Anim next = m_anims[(m_currentAnim + 1) % m_anims.Length];
      int id = m_displayObjects[0].GetInstanceID();
      units.states.StateDispatcher.instance.OnSetAnimation(id, animToPlay.Name, false, false, -1f);
      units.states.StateDispatcher.instance.OnSetAnimation(id, next.Name, true, false, -1f);
      m_currentAnim++; 
      m_currentAnim %= m_anims.Length; 
      return next.Seconds;
    }

    public override void deinit()
    {
      NGUIUtils.enableItemCamera(true, false);
      m_displayObjects.Clear(); 
      m_displayObjects = null;
      base.deinit();
    }

    public override void update(float time)
    {
      base.update(time);
      m_rotator.update(m_displayObjects);
      m_timeout -= time;
      if (m_timeout <= 0)
      {
        m_timeout = playNextAnim();
      }
    }

    protected MechTemplate MechTemplate
    {
      get
      {
        return m_mechTemplate;
      }  
    }

    /// <summary>
    /// Each bar is scaled against the largest value across all templates: base health, max speed
    /// and ability damage. AbilityDamage writes both ref arguments, and the text written to dummy
    /// becomes the second bar's header.
    /// </summary>
    protected virtual void setBars()
    {
      int overallHealth = 0;
      float overallDamage = 0, speed = 0;
      float abilityDamage = 0;
      string dummy = string.Empty; 
      GameObject[] barObjs = new GameObject[] { 
        utils.UnityUtils.getTransform(Screen, "1 Progress Bar").gameObject,
        utils.UnityUtils.getTransform(Screen, "2 Progress Bar").gameObject,
        utils.UnityUtils.getTransform(Screen, "3 Progress Bar").gameObject
      };

      foreach (var kvp in MechTemplate.Templates)
      {
        overallHealth = Mathf.Max(kvp.Value.BaseHealth, overallHealth);
        speed = Mathf.Max(kvp.Value.MaxSpeed, speed);

        kvp.Value.AbilityDamage(ref abilityDamage, ref dummy);
        overallDamage = Mathf.Max(abilityDamage, overallDamage);
      }
      SpecialAbilityTemplate ability = SpecialAbilityTemplate.getTemplate(m_mechTemplate.SpecialAbility);

      utils.NGUIUtils.setLabel(barObjs[0], "Label Header", Localizer.lookup("ui", "mechInfo_health"));
      utils.NGUIUtils.showInfoBars(barObjs[0], m_mechTemplate.BaseHealth, m_mechTemplate.BaseHealth, overallHealth, "ic_Defense", false);
      
      // abilityDamage still holds the last template's value from the loop, so it is recomputed
      // here for this template.
      m_mechTemplate.AbilityDamage(ref abilityDamage, ref dummy);
      utils.NGUIUtils.setLabel(barObjs[1], "Label Header", dummy);
      utils.NGUIUtils.showInfoBars(barObjs[1], abilityDamage, abilityDamage, overallDamage, ability.Icon, false);

      utils.NGUIUtils.setLabel(barObjs[2], "Label Header", Localizer.lookup("ui", "mechInfo_speed"));
      // All three speed arguments are converted the same way, so the bar's proportion does not
      // change.
      utils.NGUIUtils.showInfoBars(barObjs[2], m_mechTemplate.MaxSpeed * ClientSettings.MechSpeedConversion, m_mechTemplate.MaxSpeed * ClientSettings.MechSpeedConversion, speed * ClientSettings.MechSpeedConversion, "ic_Speed", false);
    }

    /// <summary>
    /// One animation mode and how long it plays before playNextAnim moves on.
    /// </summary>
    private class Anim
    {
      public MechAnimController.EMode Name;
      public float Seconds;

      public Anim(MechAnimController.EMode name, float seconds)
      {
        Name = name;
        Seconds = seconds; 
      }
    }
  }
}
