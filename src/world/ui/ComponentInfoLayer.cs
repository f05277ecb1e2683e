/*
 * Shows an info popup for a component template, with up to four stat bars and one rotating model
 * of the component. The caller first builds the bar list with createBars and passes it to the
 * constructor. init then turns on the item camera, wraps the "Window" transform, fills the bar
 * slots from that list and places the model. update spins the model each frame, and deinit turns
 * the camera back off and drops the window and the model list. createBars compares the mech's
 * stats with and without the component, and stores the two totals and a maximum in each Bar's
 * Values.
 */
using UnityEngine;
using Engine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using settings;
using utils;

namespace world.ui
{
  public class ComponentInfoLayer : InfoLayer
  {
    private ComponentTemplate m_template; 
    private List<GameObject> m_displayObjects;
    private List<Bar> m_bars;
    UI.Window m_window;
    private ObjectLocalRotator m_objectLocalRotator;

    /// <summary>
    /// Copied onto the ComponentInfoController when getController builds it.
    /// </summary>
    public float Position = 0f;

    /// <summary>
    /// Only stores the template and bars; no scene objects are touched until init.
    /// </summary>
    public ComponentInfoLayer(ComponentTemplate template, List<Bar> bars, GameObject target) : base(template.Name, template.Desc, template.Info, NGUIUtils.LAYER_FOREGROUND, target)
    {
      m_template = template;
      m_bars = bars; 
    }

    public override void init()
    {
      base.init();
      // Paired with the enableItemCamera(true, false) call in deinit.
      NGUIUtils.enableItemCamera(true, true);
      m_objectLocalRotator = new ObjectLocalRotator(); 
      Transform window = utils.UnityUtils.getTransform(Screen, "Window");
      m_window = new UI.Window(window.gameObject, -280f); 
      setBars();
      createDisplayObjects();
    }

    public override void update(float time)
    {
      base.update(time);
      // Relies on init having created m_displayObjects.
      m_objectLocalRotator.update(m_displayObjects);
    }

    protected override InfoController getController(GameObject popup)
    {
      ComponentInfoController c = popup.AddComponent<ComponentInfoController>();
      c.setLayer(Layer);
      c.Position = Position;
      return c;
    }

    public override void deinit()
    {
      NGUIUtils.enableItemCamera(true, false);
      m_window.dispose(); 
      m_displayObjects.Clear(); 
      m_displayObjects = null;
      m_window = null; 
      base.deinit();
    }

    protected ObjectTemplate Template
    {
      get
      {
        return m_template;
      }  
    }

    /// <summary>
    /// Subclasses can override this to show another template; here it returns the component
    /// template itself.
    /// </summary>
    protected virtual ObjectTemplate DisplayTemplate
    {
      get
      {
        return m_template;
      }  
    }

    /// <summary>
    /// Uses the four fixed slots "1 Progress Bar" to "4 Progress Bar". Slot i is shown only when
    /// m_bars has an entry at index i and is hidden otherwise, so any Bars past the fourth are
    /// never drawn, and a null list hides all four slots.
    /// </summary>
    protected void setBars()
    {
      GameObject[] barObjs = new GameObject[] { 
        utils.UnityUtils.getTransform(Screen, "1 Progress Bar").gameObject,
        utils.UnityUtils.getTransform(Screen, "2 Progress Bar").gameObject,
        utils.UnityUtils.getTransform(Screen, "3 Progress Bar").gameObject,
        utils.UnityUtils.getTransform(Screen, "4 Progress Bar").gameObject
      };

      for (int i = 0; i < 4; i++)
      {
        // Each slot has two bars. "Foreground" gets SliderValue and "Foreground Plus" is reset to
        // 0.
        Transform[] progressBars = new Transform[] { 
          utils.UnityUtils.getTransform(barObjs[i], "Foreground"), 
          utils.UnityUtils.getTransform(barObjs[i], "Foreground Plus") 
        };

        UIProgressBar[] bars = new UIProgressBar[] {
          progressBars[0].gameObject.GetComponent<UIProgressBar>(),
          progressBars[1].gameObject.GetComponent<UIProgressBar>()
        };

        if (m_bars != null && i < m_bars.Count)
        {
          utils.UnityUtils.setActive(barObjs[i].transform, true);
          string valToShow;

          float val;
          // The percent format is used only when Value parses as a float in the invariant culture.
          // Otherwise the plain-text branch below is used, even for percent stats.
          if (m_bars[i].ValueIsPercent && float.TryParse(m_bars[i].Value, NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out val))
          {
            // A fraction becomes whole percent, e.g. Value "0.25" gives 25.
            val = Mathf.RoundToInt(val * 100f);
            float diff = m_bars[i].Values[1] - m_bars[i].Values[0];
            // The plain percent text is used when Values[0] is exactly 1 or nothing changes.
            // Otherwise the text also shows the change, e.g. Values 0.2 and 0.35 give diff 0.15,
            // so value2 is 15 to two decimals and the positive key is chosen.
            if (m_bars[i].Values[0] == 1 || diff == 0)
            {
              valToShow = Localizer.lookup("ui", "genericPercent", Localizer.sub("value", val.ToString()));
            }
            else
            {
              Dictionary<string, string> subs = new Dictionary<string, string>()
              {
                { "value1", val.ToString() },
                { "value2", utils.TextUtils.DecimalPlaces(Mathf.Abs((diff * 100f)), 2) }
              };
              if (diff > 0)
                valToShow = Localizer.lookup("ui", "mechLoadout_statValuePercent", subs);
              else
                valToShow = Localizer.lookup("ui", "mechLoadout_statValuePercentNeg", subs);
            }
          }
          else
          {
            // Here Value is shown as its raw text. With Values 10 and 12 the difference is 2, so
            // value2 is "2" and the key depends on sign and HigherIsBad.
            float difference = m_bars[i].Values[1] - m_bars[i].Values[0];
            if (difference == 0)
            {
              valToShow = m_bars[i].Value;
            }
            else
            {
              Dictionary<string, string> subs = new Dictionary<string, string>()
              {
                { "value1", m_bars[i].Value },
                { "value2", utils.TextUtils.DecimalPlaces(Mathf.Abs(difference)) }
              };
              // When higher is bad, the key choice is inverted. A drop uses the SmallPos key and a
              // rise uses SmallBadPos.
              if (m_bars[i].HigherIsBad)
              {
                if (difference < 0)
                  valToShow = Localizer.lookup("ui", "mechLoadout_statValueSmallPos", subs);
                else
                  valToShow = Localizer.lookup("ui", "mechLoadout_statValueSmallBadPos", subs);
              }
              else
              {
                if (difference > 0)
                  valToShow = Localizer.lookup("ui", "mechLoadout_statValuePos", subs);
                else
                  valToShow = Localizer.lookup("ui", "mechLoadout_statValueNeg", subs);
              }
            }
          }

          utils.NGUIUtils.setLabel(barObjs[i], "Label Header", m_bars[i].Label);
          utils.NGUIUtils.setLabel(barObjs[i], "Label Counter", valToShow);
          bars[0].value = m_bars[i].SliderValue;
          bars[1].value = 0f;

          // Update the background icon 

          Transform icon = utils.UnityUtils.getTransform(barObjs[i], "Sprite");
          UISprite sprite = icon.GetComponent<UISprite>();
          // Icon defaults to "ic_Offense" unless createBars set it.
          sprite.spriteName = m_bars[i].Icon;
        }
        else
        {
          barObjs[i].SetActive(false);
        }
      }
    }

    /// <summary>
    /// Weapons get scale 1.75 and x -320; other types get 2.25 and x -280. The scale multiplies
    /// DisplayScale, so a weapon with DisplayScale 1 is built at 1.75. The single model is kept in
    /// a list because the rotator takes a list.
    /// </summary>
    protected void createDisplayObjects()
    {
      bool isWeapon = m_template.Type == "Weapon";
      float scale = isWeapon ? 1.75f : 2.25f; 
      m_displayObjects = new List<GameObject>();
      float ox = isWeapon ? -320: -280, oy = -10, oz = -100f;
      string model = m_template.getModelTemplate(); 

      Transform panel = utils.UnityUtils.getTransform(Screen, "Info Panel");
      GameObject displayObj = utils.UnityUtils.createDisplayObject(panel, model, m_template.DisplayScale * scale);
      utils.UnityUtils.SetLayer(displayObj, NGUIUtils.LAYER_WINDOW);
      displayObj.transform.localPosition = new Vector3(ox, oy, oz);
      displayObj.transform.localRotation = Quaternion.Euler(15f, 135f, -15f);
      // Applied after the model is created and posed.
      m_template.modifyModel(displayObj);
      m_displayObjects.Add(displayObj);
    }

    /// <summary>
    /// Builds one Bar for each stat index the template changes from the base values. Each Bar
    /// carries Values[0] from the current loadout totals, Values[1] from the totals with this
    /// template fitted, and Values[2] from the maximum.
    /// </summary>
    public static List<Bar> createBars(Mech mech, ComponentTemplate template)
    {
      List<Bar> result = new List<Bar>();
      Player player = Player.getPlayer(UserSerialization.ELocation.Home);
      var currentLoadout = player.getMechLoadout(mech, false, false);
      ComponentTemplate toSwitch = null;
      // toSwitch is whatever the loadout holds in the template's Type slot. It stays null when
      // there is no loadout or the slot is empty.
      if (currentLoadout != null)
        currentLoadout.TryGetValue(template.Type, out toSwitch);
      bool isSame = toSwitch == template;

      // baseValue is never changed. It is the reference used to detect which stat indices the
      // template alters in switchValue.
      float[] baseValue = ComponentUtils.baseValues();
      float[] switchValue = ComponentUtils.baseValues();
      ComponentUtils.stats(mech, template, switchValue);

      float[] max = ComponentUtils.baseValues(); 
      ComponentUtils.maxStats(max);

      // values totals the whole loadout, but leaves out the same-type slot when the template is
      // already fitted. prevValues starts from the template and adds every loadout component of
      // another type.
      float[] values = ComponentUtils.baseValues();
      float[] prevValues = ComponentUtils.baseValues();
      ComponentUtils.stats(mech, template, prevValues);

      if (currentLoadout != null)
      {
        foreach (var kvPair in currentLoadout)
        {
          var component = kvPair.Value;
          if (isSame == false || component.Type != template.Type)
            ComponentUtils.stats(mech, component, values);

          if (component.Type != template.Type)
            ComponentUtils.stats(mech, component, prevValues);
        }
      }

      bool showShieldDiff = false;
      bool showSpeedDiff = false;
      bool showEvasiveDiff = false;
      // Indices 2 and 14, 6 and 7, and 10 and 11 share one bar per pair. Once either index of a
      // pair adds a bar, the other is skipped. For example, if both 2 and 14 differ, only index 2
      // gets a bar.
      for (int i = 0; i < 36; i++)
      {
        if (switchValue[i] != baseValue[i])
        {
          bool isShield = i == 2 || i == 14;
          if (isShield && showShieldDiff)
            continue;

          bool isSpeed = i == 7 || i == 6;
          if (isSpeed && showSpeedDiff)
            continue;

          bool isEvasive = i == 10 || i == 11;
          if (isEvasive && showEvasiveDiff)
            continue;

          float currentValue = ComponentUtils.value(mech, i, values);
          float prevValue = ComponentUtils.value(mech, i, prevValues);
          float maxValue = ComponentUtils.value(mech, i, max);

          // The slider shows prevValue as a fraction of maxValue, e.g. 30 of 120 gives 0.25. The
          // label text is prevValue formatted by DecimalPlaces.
          Bar bar = new Bar(ComponentUtils.name(i, toSwitch, template), TextUtils.DecimalPlaces(prevValue), prevValue / maxValue);
          bar.Values[0] = currentValue;
          bar.Values[1] = prevValue;
          bar.Values[2] = maxValue; 
          bar.HigherIsBad = ComponentUtils.lowerIsBetter(i);
          bar.Icon = ComponentUtils.getIcon(i);
          bar.ValueIsPercent = ComponentUtils.valueIsPercent(i);
          result.Add(bar);
          if (isShield)
            showShieldDiff = true;
          else if (isSpeed)
            showSpeedDiff = true;
          else if (isEvasive)
            showEvasiveDiff = true;
        }
      }

      return result;
    }

    /// <summary>
    /// Data for one stat bar. Values holds the current total, the total with the component and the
    /// maximum, and setBars reads the first two.
    /// </summary>
    public class Bar
    {
      public string Label;
      public string Value;
      public float SliderValue;
      public bool HigherIsBad;
      public bool ValueIsPercent;
      public float[] Values = new float[3];
      public string Icon = "ic_Offense";

      public Bar(string label, string val, float sliderVal)
      {
        Label = label;
        Value = val;
        SliderValue = sliderVal; 
      }
    }
  }
}
